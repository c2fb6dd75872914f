/*
 * Draws an editor sphere at the object's position, grey when its Rigidbody is sleeping and green
 * otherwise.
 */
using UnityEngine;

public class RigidBodyHelper : MonoBehaviour
{
   Transform m_transform;
   Rigidbody m_rigidbody;
   bool initialized = false;

   void Awake()
   {
      m_transform = this.transform;
      m_rigidbody = GetComponent<Rigidbody>();
      if (m_rigidbody != null) initialized = true;
   }

   void OnDrawGizmos()
   {
      // Awake sets initialized only when a Rigidbody was found, so objects without one draw
      // nothing.
      if (!initialized) return;

      if (GetComponent<Rigidbody>().IsSleeping())
               Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);

            else Gizmos.color = new Color(0f, 0.5f, 0f, 0.75f);

            Gizmos.DrawSphere(m_transform.position, 0.25f);
   }
}

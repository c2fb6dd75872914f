/*
 * Picks random spawn points on a ring sector around this object, using distance and angle ranges
 * chosen per stage. OnDrawGizmos draws that sector's inner and outer arcs for displayStage.
 */
using UnityEngine;
using SelneRa;

public class PrototypeSpawner : MonoBehaviour {
    [System.Serializable]
    public class SpawnerConstraints
    {
        /// <summary>
        /// Ranges for one stage: distances in world units and angles in degrees, before GetPosition
        /// adds its 90 degree offset.
        /// </summary>
        public Stage stage;
        public float minDistance = 5f;
        public float maxDistance = 25f;
        [Range(0, 360)]
        public int minAngle = 15;
        [Range(0, 360)]
        public int maxAngle = 45;
    }

    public SpawnerConstraints[] constraints;
    public Stage displayStage;

    /// <summary>
    /// These read the constraint for displayStage and need an entry for that stage to exist.
    /// </summary>
    public float minDistance {
        get {
            return GetConstraint(displayStage).minDistance;
        }
    }

    public float maxDistance {
        get {
            return GetConstraint(displayStage).maxDistance;
        }
    }

    public int minAngle {
        get {
            return GetConstraint(displayStage).minAngle;
        }
    }

    public int maxAngle {
        get {
            return GetConstraint(displayStage).maxAngle;
        }
    }

    /// <summary>
    /// Linear search that returns the first entry for the stage, or null.
    /// </summary>
    private SpawnerConstraints GetConstraint(Stage stage)
    {
        foreach(SpawnerConstraints constraint in constraints)
        {
            if(constraint.stage == stage)
            {
                return constraint;
            }
        }
        return null;
    }

    public Vector3 GetPosition(Stage stage)
    {
        CGDebug.Log("Spanwer Generating position for " + stage);

        SpawnerConstraints constraint = GetConstraint(stage);
        float distance = Random.Range(constraint.minDistance, constraint.maxDistance);
        // Both bounds are ints, so the int overload applies: whole degrees, with maxAngle itself
        // excluded.
        float angle = Random.Range(constraint.minAngle, constraint.maxAngle);

        // An angle of 30 at distance 10 becomes 120 degrees, an offset of about (8.66, 0, -5).
        return transform.position + CalcPointAtAngle(90f + angle, distance);
    }

    private Vector3 CalcPointAtAngle(float angle, float radius)
    {
        angle = Mathf.Repeat(angle, 360f);
        angle = angle * Mathf.Deg2Rad;

        // Sin on x and cos on z put 0 degrees on +z and 90 degrees on +x.
        Vector3 point = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)) * radius;
        return point;
    }

    private void OnDrawGizmos()
    {
        if(constraints.Length <= 0)
        {
            return;
        }

        Gizmos.color = Color.blue;

        Gizmos.color = Color.red;
        // Integer division draws whole 10 degree segments only: 15 to 45 gives three, and 15 to 50
        // also gives three, leaving the last 5 degrees undrawn.
        for (int i = 0; i < (maxAngle - minAngle) / 10; i++)
        {
            float current = (i * 10);
            float next = ((i + 1) * 10);
            Gizmos.DrawLine(transform.position + CalcPointAtAngle(90 + minAngle + current, minDistance), transform.position + CalcPointAtAngle(90 + minAngle + next, minDistance));
        }

        Gizmos.color = Color.blue;

        // The same arc at maxDistance.
        for (int i = 0; i < (maxAngle - minAngle) / 10; i++)
        {
            float current = (i * 10);
            float next = ((i + 1) * 10);
            Gizmos.DrawLine(transform.position + CalcPointAtAngle(90 + minAngle + current, maxDistance), transform.position + CalcPointAtAngle(90 + minAngle + next, maxDistance));
        }

        Gizmos.color = Color.cyan;
    }
}

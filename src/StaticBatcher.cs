using UnityEngine;
using SelneRa;

public class StaticBatcher : MonoBehaviour {

   // Use this for initialization
   void Start () {
      // Prevent build error with Unity Free not supporting StaticBatchingUtility
      // Also fix runtime warnings on other systems
      try {
        CGDebug.Log("Batching Stage " + name);
         // Any exception from Combine is logged with the same message, whatever its cause.
         StaticBatchingUtility.Combine(gameObject);
      } catch {
         CGDebug.LogError("Game not compiled in Unity Pro!");
      }
   }

}

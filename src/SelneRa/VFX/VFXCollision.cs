/*
 * Spawns a particle effect where this object touches a collider whose shared physic material name
 * matches the configured name, for both solid collisions and trigger entries. The effect is loaded
 * asynchronously from the configured bundle path. The hit position and rotation travel as user
 * data and are applied once the load callback reports completion, with the instance parented to
 * this object and named after the last path segment.
 */
using System;
using UnityEngine;
using SelneRa;

namespace SelneRa.VFX
{
	public class VFXCollision : MonoBehaviour {

		[Serializable]
		public class VFXReference
		{
			public string MaterialName;
			public string BundlePath;
		}

		public VFXReference References;

		void OnCollisionEnter (Collision col)
        {
            PhysicMaterial hitmaterials = col.collider.sharedMaterial;
            if(hitmaterials != null && hitmaterials.name == References.MaterialName)
            {
                // Only the first contact point is used.
                Vector3 hitpoint = col.contacts[0].point;
                Generate(References.BundlePath, hitpoint, Quaternion.Euler(0, 0, 0));
            }
        }

        void OnTriggerEnter (Collider other)
        {
            PhysicMaterial hitmaterials = other.sharedMaterial;
            if(hitmaterials != null && hitmaterials.name == References.MaterialName)
            {
                // Trigger entries have no contact points, so the point on the other collider's
                // bounds closest to this object's position is used instead.
                Vector3 hitpoint = other.ClosestPointOnBounds(transform.position);
                Generate(References.BundlePath, hitpoint, Quaternion.Euler(0, 0, 0));
            }
        }

		private void Generate(string bundlepath, Vector3 position, Quaternion rotation)
		{
		    // Position goes at index 0 and rotation at index 1; OnPrefabLoaded unboxes them in
		    // that order.
		    object[] UserData = new object[2];
		    UserData[0] = position;
		    UserData[1] = rotation;
		    ResourceManager.Load(bundlepath, OnPrefabLoaded, ResourceManager.ResourceType.Object, UserData);
		}

		void OnPrefabLoaded(ResourceEvent inEvent,string inUrl,object inObject,object inUserData)
		{
		    // Load events other than COMPLETE and ERROR are ignored.
		    if(inEvent.Equals(ResourceEvent.COMPLETE))
		    {
		    	Log(inUrl + " loaded");
		        object[] pos_rot= inUserData as object[];
		        string particlename = System.IO.Path.GetFileName( inUrl );
		        MonoBehaviour instantiatedparticle = Utilities.Instantiate<MonoBehaviour>(inObject,particlename,transform);
		        instantiatedparticle.transform.position = (Vector3)pos_rot[0];
		        instantiatedparticle.transform.rotation = (Quaternion)pos_rot[1];
		    }
		    else if (inEvent == ResourceEvent.ERROR)
		    {
		    	LogError("ERROR!!! Failed to load the particle, " + inUrl);	
		    }
		}

		private static void LogError (string message)
		{
		    Debug.LogError("VFXParticleGenerator Log: " + message);
		}

		private static void Log (string message, CGDebug.Mask mask = CGDebug.Mask.VFX)
		{
		    CGDebug.Log("VFXParticleGenerator Log: " + message, mask);
		}
	}
}

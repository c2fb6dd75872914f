// Stand-in for Photon PUN's PhotonView: view ids, ownership and RPCs run on this process's own views.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
	private int mViewID;

	public OwnershipOption ownershipTransfer = OwnershipOption.Fixed;

	public int viewID
	{
		get { return mViewID; }
		set
		{
			int old = mViewID;
			mViewID = value;
			ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
			PhotonNetwork.RegisterView(this, old);
		}
	}

	public int ownerId { get; set; }

	public bool isSceneView
	{
		get { return ownerId == 0; }
	}

	/// <summary>
	/// Only the local player can be found here, so a view owned by anyone else gives null, while
	/// PUN looks the owner up among the room's players.
	/// </summary>
	public PhotonPlayer owner
	{
		get { return ownerId == PhotonNetwork.player.ID ? PhotonNetwork.player : null; }
	}

	public bool isMine
	{
		get { return ownerId == PhotonNetwork.player.ID || (isSceneView && PhotonNetwork.isMasterClient); }
	}

	// Targets that include this client run the [PunRPC] method on this object's behaviours now, or "ViaServer"
	// when the server sends it back, on the next frame; "Others" reach no one.
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered)
		{
			return;
		}
		if (parameters == null)
		{
			parameters = new object[0];
		}
		if (target == PhotonTargets.AllBufferedViaServer)
		{
			StartCoroutine(Echo(methodName, parameters));
			return;
		}
		Run(methodName, parameters);
	}

	private System.Collections.IEnumerator Echo(string methodName, object[] parameters)
	{
		yield return null;
		Run(methodName, parameters);
	}

	private void Run(string methodName, object[] parameters)
	{
		bool found = false;
		foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
		{
			MethodInfo method = FindRpc(behaviour.GetType(), methodName, parameters);
			if (method != null)
			{
				found = true;
				method.Invoke(behaviour, parameters);
			}
		}
		if (!found)
		{
			Debug.LogError("View " + viewID + ": no RPC method " + methodName + " takes " + parameters.Length + " argument(s).");
		}
	}

	private static MethodInfo FindRpc(System.Type type, string name, object[] parameters)
	{
		for (System.Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (method.Name == name && method.IsDefined(typeof(PunRPCAttribute), true) && Fits(method.GetParameters(), parameters))
				{
					return method;
				}
			}
		}
		return null;
	}

	private static bool Fits(ParameterInfo[] declared, object[] given)
	{
		if (declared.Length != given.Length)
		{
			return false;
		}
		for (int i = 0; i < declared.Length; i++)
		{
			System.Type type = declared[i].ParameterType;
			if (given[i] == null ? type.IsValueType : !type.IsInstanceOfType(given[i]))
			{
				return false;
			}
		}
		return true;
	}

	private void OnDestroy()
	{
		PhotonNetwork.UnregisterView(this);
	}

	public override string ToString()
	{
		return string.Format("View ({0}) on {1}", viewID, gameObject != null ? gameObject.name : "GO==null");
	}
}

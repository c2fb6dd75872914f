/*
 * Freeze powerup that places ice cubes at nearby colliders whose names contain "spine". Initialize
 * raises the activation event, then spawns one cube at each such collider found within 100 units
 * on cubeMask; the match ignores case. The spawned cubes are kept in a list. SetCubesTrigger can
 * later turn them all into triggers, and Cleanup destroys them. Subscribers to OnFreezeDeactivated
 * can hear it from HandleOnGoal and again from Cleanup.
 */
using UnityEngine;
using SelneRa;
using System;
using System.Collections.Generic;

public class FreezeBall : PowerupEffect
{
    public GameObject iceCubePrefab;
    
    public LayerMask cubeMask;

    /// <summary>
    /// Holds the cubes spawned by Initialize. It stays null until Initialize runs, so calling
    /// SetCubesTrigger before Initialize throws.
    /// </summary>
    private List<GameObject> cubes;

    public static event Action OnFreezeActivated;
    public static event Action OnFreezeDeactivated;

    public override void Initialize(Transform ball, Transform foot, Vector3 goalPoint)
    {
        base.Initialize(ball, foot, goalPoint);
        
        if (powerupAudio != null)
        {
           powerupAudio.AddPower("Iceball");
        }

        if (OnFreezeActivated != null)
        {
            OnFreezeActivated();
        }

        //cubes

        Collider[] spines = Physics.OverlapSphere(mTransform.position, 100, cubeMask);
        cubes = new List<GameObject>();

        // If the fire ball powerup is already running, the new cubes start as triggers, so nothing
        // collides with them physically.
        bool blazing = PowerupManager.PowerupIsActive(PowerupType.FireBall);

        for (int i = 0; i < spines.Length; i++)
        {
            if (spines[i].name.ToLower().Contains("spine"))
            {
                GameObject cube = Instantiate(iceCubePrefab, spines[i].transform.position, Quaternion.identity);
                cubes.Add(cube);

                if (blazing)
                {
                    cube.GetComponent<Collider>().isTrigger = true;
                }
            }
        }
    }

    public override void HandleOnGoal()
    {
        base.HandleOnGoal();

        if (OnFreezeDeactivated != null)
        {
            OnFreezeDeactivated();
        }
    }

    public override void Cleanup(float vfx, float self)
    {
        if (cubes != null)
        {
            while (cubes.Count > 0)
            {
                GameObject cube = cubes[0];
                cubes.RemoveAt(0);
                Destroy(cube);
            }
        }

        if (OnFreezeDeactivated != null)
        {
            OnFreezeDeactivated();
        }
        

        base.Cleanup(vfx, self);
    }

    public void SetCubesTrigger()
    {
        foreach(GameObject go in cubes)
        {
            go.GetComponent<Collider>().isTrigger = true;
        }
    }
}

/*
 * Destroys its game object _LifeTime seconds after Start by invoking OnDestroy.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
    public float _LifeTime = 1.0f;

    void Start()
    {
        Invoke("OnDestroy", _LifeTime);
    }

    void OnDestroy()
    {
        Destroy(gameObject);
    }
}

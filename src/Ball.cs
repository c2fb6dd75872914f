/*
 * Records where the ball starts so Reset can return it there at rest, and slows it sharply when it
 * hits an object tagged Net.
 */
using UnityEngine;

public class Ball : MonoBehaviour {

    public Vector3 startPos;

	// Use this for initialization
	void Start () {

        startPos = transform.position;
    }

    void OnCollisionEnter(Collision col)
    {
        if(col.transform.tag == "Net" )
        {
            // Keeps 15% of the speed, so 20 m/s becomes 3 m/s.
            GetComponent<Rigidbody>().velocity *= 0.15f;
        }
    }

    public void Reset()
    {
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        transform.rotation = Quaternion.identity;
		transform.position = startPos;
        
    }
}

using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(Rigidbody))]

public class PlayerControlScript : MonoBehaviour
{
    /// <summary>
    /// Drives movement from the Animator's Speed and Direction parameters rather than from root
    /// motion.
    /// </summary>
    Animator anim;                  // a reference to the animator on the character

    [System.NonSerialized]
    public float meshMoveSpeed = 4.0f;
    [System.NonSerialized]
    public float animSpeed = 1.0f;              // multiplier for animation speed

    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animator>();
        // With a second layer present it is given full weight so its animations play over the base
        // layer.
        if (anim.layerCount == 2)
            anim.SetLayerWeight(1, 1);
    }

    /// <summary>
    /// Overriding OnAnimatorMove takes position control from the Animator; the parameters move the
    /// character along z and x scaled by meshMoveSpeed.
    /// </summary>
    void OnAnimatorMove()
    {
        if (anim)
        {
            
            Vector3 lNewLocalPosition = transform.position;
            lNewLocalPosition.z += anim.GetFloat("Speed") * meshMoveSpeed * Time.deltaTime;
            lNewLocalPosition.x += anim.GetFloat("Direction") * meshMoveSpeed * Time.deltaTime;

            transform.position = lNewLocalPosition;
        }
    }
	
    // These stuff are required for using animator only
    void Update()
    {
        float h = Input.GetAxis("Horizontal");      // setup h variable as our horizontal input axis
        float v = Input.GetAxis("Vertical");        // setup v variables as our vertical input axis
        anim.SetFloat("Speed", v);                  // set out "Speed" parameter based on the vertical input axis
        anim.SetFloat("Direction", h);                  // set out "Direction" parameter based on the horizontal input axis
        anim.speed = animSpeed;                     // set the speed of our animator to the public variable "animSpeed"

        // Both branches set the same speed, so forward and backward input move at 1 unit per
        // second.
        if (v <= 0)
        {
            meshMoveSpeed = 1;                      // held running speed
        }
        else
        {
            meshMoveSpeed = 1;                      // held running speed
        }

        // GetButtonDown is true for a single frame, so the kick and header flags stay set only on
        // the frame the press is seen.
        if (Input.GetButtonDown("Fire1"))
            anim.SetBool("Kick01", true);
        else
            anim.SetBool("Kick01", false);

        if (Input.GetButtonDown("Fire2"))
            anim.SetBool("Header01", true);
        else
            anim.SetBool("Header01", false);
    } 
}

/*
 * Moves the rigidbody along x between initial x plus and minus distanceLeft, spending moveTime
 * seconds per leg and reversing at each end.
 */
using UnityEngine;


public class BackAndForth : MonoBehaviour
{
		public float distanceLeft;
		public float moveTime;
		
		Vector3 initialPos;

		Vector3 left; 
		Vector3 right;
		
		bool goingLeft = true;
		float timeSinceReverse = 0;
		void Start()
		{
				initialPos = transform.position;
				//starting position is middle of movement?
				left = initialPos;
				left.x+=distanceLeft;
				right = initialPos;
				right.x-=distanceLeft;
				
		}
		
		void Update()
		{
				var newPos = transform.position;
				if(goingLeft)
				{
						// Lerp clamps its fraction to 0..1, so the first frame places the object
						// at initial x minus distanceLeft.
						newPos = Vector3.Lerp(right, left, timeSinceReverse/moveTime);
				}
				else
				{
						newPos = Vector3.Lerp(left, right, timeSinceReverse/moveTime);
				}
				
				timeSinceReverse+=Time.deltaTime;
				if(timeSinceReverse >= moveTime)
				{
						goingLeft = !goingLeft;
						timeSinceReverse = 0;
				}
				
				
		GetComponent<Rigidbody>().MovePosition(newPos);
		}
}

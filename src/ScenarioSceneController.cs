/*
 * Draws editor gizmos for a shot scenario. It shows the play area and goal boxes, then the ball,
 * goaltender, player and each defender as boxes with a short blue facing line. Positions in data
 * are offsets: the ball, player and defenders are added to NormalizedWorld, and the goaltender to
 * NormalizedGoal. Both anchors are derived from areaBounds. The goaltender and defenders face the
 * player, the player faces the goal anchor, and the ball faces along data.ballDirection.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScenarioSceneController : MonoBehaviour
{
	public Transform player;
	public Transform ball;
	
	public GameObject goaltenderPrefab;
	public GameObject defenderPrefab;

    public Bounds areaBounds;
    public Bounds goalieBounds;
    public Vector3 goalTenderPosition;

    public ShotScenarioData data = new ShotScenarioData();

    static Vector3 CHAR_GIZMO
    {
        get
        {
            return new Vector3(1, 0, 1);
        }
    }

    public Vector3 NormalizedGoal
    {
        get
        {
            // Example: center (0,0,0) with extents (10,4,20) gives (0,-2,10); NormalizedWorld
            // below gives (0,-2,-10) for the same bounds.
            return areaBounds.center + new Vector3(0, -areaBounds.extents.y / 2, areaBounds.extents.z / 2);
        }
    }

    public Vector3 NormalizedWorld
    {
        get
        {
            return areaBounds.center + new Vector3(0, -areaBounds.extents.y / 2, -areaBounds.extents.z / 2);
        }
    }

    Vector3 GoalTenderForward
    {
        get
        {
            return GetForward(goalTenderPosition + NormalizedGoal, data.playerPosition + NormalizedWorld);
        }
    }

    Vector3 PlayerForward
    {
        get
        {
            return GetForward(data.playerPosition + NormalizedWorld, NormalizedGoal);
        }
    }

    Vector3 GetDefenderForward(DefenderData defender)
    {
        return GetForward(defender.position + NormalizedWorld, data.playerPosition + NormalizedWorld);
    }

    Vector3 BallForward
    {
        get
        {
            // ballDirection is a yaw in degrees about the Y axis: 0 faces +z and 90 faces +x.
            return (Quaternion.Euler(0, data.ballDirection, 0) * Vector3.forward).normalized;
        }
    }

	void Awake ()
	{
	}

	void OnDrawGizmos ()
	{
        //Playing field
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(areaBounds.center, areaBounds.extents);

        //Goalie goal
        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(goalieBounds.center, goalieBounds.extents);

        //Ball
        Gizmos.DrawWireSphere(data.ballPosition + NormalizedWorld, 0.5f);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(data.ballPosition + NormalizedWorld, data.ballPosition + NormalizedWorld + BallForward * 2);

        //Goaltender placeholder
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(goalTenderPosition + NormalizedGoal, CHAR_GIZMO);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(goalTenderPosition + NormalizedGoal, goalTenderPosition + NormalizedGoal + GoalTenderForward * 2);

        //Player placeholder
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(data.playerPosition + NormalizedWorld, CHAR_GIZMO);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(data.playerPosition + NormalizedWorld, data.playerPosition + NormalizedWorld + PlayerForward * 2);

        //Defenders placeholder
        foreach (DefenderData defender in data.defenders)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(defender.position + NormalizedWorld, CHAR_GIZMO);
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(defender.position + NormalizedWorld, defender.position + NormalizedWorld + GetDefenderForward(defender) * 2);
        }
    }

    Vector3 GetForward(Vector3 origin, Vector3 target)
    {
        // Returns a unit vector, or the zero vector when origin equals target, in which case the
        // facing line collapses to a point.
        return (target - origin).normalized;
    }
}

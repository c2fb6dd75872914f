/*
 * Base obstacle component that tags an object with an obstacle type (Stone by default) and a
 * difficulty.
 */
using UnityEngine;
using SelneRa;

public class ScenarioObstacles : MonoBehaviour
{
    public ObstacleType _Type = ObstacleType.Stone;

    public ObstaclesDifficulty _Difficulty;
}

/*
 * Component holding a public, inspector-serialized list of scenario obstacles.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

public class ObstaclesParent : MonoBehaviour
{
    public List<ScenarioObstacles> _ObstaclesCached = new List<ScenarioObstacles>();
}

/*
 * Cliff obstacle type; adds nothing to the ScenarioObstacles fields.
 */
using UnityEngine;
using SelneRa;

public class ObCliff : ScenarioObstacles
{
}

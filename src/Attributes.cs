/*
 * Serializable data for defender obstacles: each entry pairs an obstacle type and difficulty with
 * a percentage difficulty and two ranges, and DefenderStats groups those entries in one list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DefenderAttributes
{
    public ObstacleType _DefenderType;
    public ObstaclesDifficulty _DefenderDifficulty;
    [Tooltip("Difficulty Range, values from 0 - 1, 0.1 -> 10%, 0.2 -> 20%, so on..")]
    public float _PercentageDifficulty;
    public float _ProximityCheckRange;
    [Tooltip("Must be greater than proximity check range")]
    public float _BallReactionRange;
}

[System.Serializable]
public class DefenderStats
{
    public List<DefenderAttributes> _Attributes;
}

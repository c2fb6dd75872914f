/*
 * Serializable pairing of a level index with a powerup type unlocked there.
 */
using System;
using SelneRa.SoccerHeroes.Gameplay.Booster;

[Serializable]
public class PowerUpUnLockData
{
    #region Public Variables

    public int _UnlocksAtLevelIdx;
    public PowerupType _Type = PowerupType.Undefined;

    #endregion
}

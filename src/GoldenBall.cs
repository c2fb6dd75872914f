/*
 * Golden ball powerup: runs the shared PowerupEffect setup and registers the "Goldenball" power
 * with the audio.
 */
using UnityEngine;
 
public class GoldenBall : PowerupEffect
{
    public const float SCORE_MULTIPLIER = 2;

    public override void Initialize(Transform ball, Transform foot, Vector3 goalPoint)
    {
        base.Initialize(ball, foot, goalPoint);

        if (powerupAudio != null)
        {
            powerupAudio.AddPower("Goldenball");
        }
    }
}

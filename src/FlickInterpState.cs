/// <summary>
/// Where FlickInterpreter is within one flick: waiting, tracking before the foot hits the ball, or
/// steering the curl after it.
/// </summary>
public enum FlickInterpState
{
	Idle = 0,
	PreKickImpact,
	PostKickImpact
}

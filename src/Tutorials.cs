/// <summary>
/// Names of the tutorials (TutorialManager ids) that code starts or checks by name.
/// </summary>
public static class Tutorials
{
	public const string TutorialReplyHostChallenge = "TutorialReplyHostChallenge";
	public const string TutorialAcceptHostChallenge = "TutorialAcceptHostChallenge";
}

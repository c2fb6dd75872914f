/// <summary>
/// A round limited by kicks (Quest_Type.SHOOT). The kicks are counted by the match and the lives
/// panel; the quest holds the targets.
/// </summary>
public class QuestShoot : IQuest
{
}

/*
 * Holds the two gender names as string constants.
 */
namespace SelneRa.SoccerHeroes.Gameplay.Avatar
{
    public class Gender
    {
        public const string _Male = "Male";
        public const string _Female = "Female";
    }
}

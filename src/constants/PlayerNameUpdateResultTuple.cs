/*
 * Carries a player name and tag together with the result of a name change.
 */
namespace DraroZo.Avatar
{
    public struct PlayerNameUpdateResultTuple
    {
        public string PlayerName;
        public string LanroraTag;

        public PlayerNameChangeResultIdentifier Result;
    }
}

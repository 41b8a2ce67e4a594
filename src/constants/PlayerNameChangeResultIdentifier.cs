/*
 * Lists one success value and three failure reasons for a player name change.
 */
namespace DraroZo.Avatar
{
    public enum PlayerNameChangeResultIdentifier
    {
        SUCCESSFUL,
        TOO_LONG,
        TOO_SHORT,
        INVALID_CHARACTERS
    }
}

using DraroZo.Avatar;

namespace DraroZo.Services.Client
{
    //--- Events ---
    public delegate void PlayerPresenceHandler(PlayerProfile player);

    public interface IPlayerPresenceService : IGameService
    {
        //--- Events ---
        event PlayerPresenceHandler PlayerStatusUpdated;
        event PlayerPresenceHandler PlayerCameOnline;

        //--- Queries ---

        System.Collections.Generic.List<PlayerProfile> GetPresentPlayers();

        /// <summary>
        /// Checks for a player online state.
        /// </summary>
        bool IsPlayerOnline(string lanroraTag);
    }
}

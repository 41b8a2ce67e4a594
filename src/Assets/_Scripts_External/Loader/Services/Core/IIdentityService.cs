/*
 * Declares the identity service contract: connecting and disconnecting Facebook, Game Center and
 * Google Play accounts, plus an IdChanged event that passes the changed id as a string.
 */
namespace DraroZo.Services
{
    public delegate void IdentityUpdateEventHandler( string id );

    public interface IIdentityService : ICoreService
    {
        event IdentityUpdateEventHandler IdChanged;

        void ConnectFacebook(string token, string facebookId);
        void DisconnectFacebook();

        void ConnectGameCenter(string userid, string username, bool isUnderage);
        void DisconnectGameCenter();

        void ConnectGooglePlay();
        void DisconnectGooglePlay();
    }
}

/*
 * Friends service contract that links the presence, player data and notification services through
 * three IRequireService bases. Control calls send, cancel, accept, decline or remove a friend by
 * PlayerProfile, and each has a matching per-player event. FriendListUpdated and
 * FriendRequestsUpdated carry whole lists. Fetching and getting are separate calls for both
 * friends and requests.
 */
using System.Collections.Generic;

using DraroZo.Avatar;

namespace DraroZo.Services.Client
{
    public delegate void FriendEventHandler(PlayerProfile player);
    //--- Events ---
    public delegate void FriendListEventHandler(List<PlayerProfile> friendList);
    /// <summary>
    /// Incoming and outgoing requests arrive together in one call.
    /// </summary>
    public delegate void FriendRequestEventHandler(List<PlayerProfile> incomingRequests, List<PlayerProfile> outgoingRequests);
                                    
    public interface IFriendsService : IGameService, IRequireService<IPlayerPresenceService>, IRequireService<PlayerDataService>, IRequireService<INotificationService>
    {
        //--- Events ---
        event FriendEventHandler FriendRequestReceived;    //NOTE Used to display request popup.
        event FriendEventHandler FriendRequestAccepted;    //NOTE Used to display success popup.
        event FriendEventHandler FriendRequestDeclined;
        event FriendEventHandler FriendRequestSent;
        event FriendEventHandler FriendRequestCancelled;
        event FriendEventHandler FriendRemoved;

        event FriendListEventHandler FriendListUpdated;
        event FriendRequestEventHandler FriendRequestsUpdated;

        //--- Control ---
        void SendFriendRequest(PlayerProfile player);
        void CancelFriendRequest(PlayerProfile player);
        void AcceptFriendRequest(PlayerProfile player);
        void DeclineFriendRequest(PlayerProfile player);
        void RemoveFriend(PlayerProfile player);

        //--- Queries ---
        void FetchFriends();
        List<PlayerProfile> GetAllFriends();
        /// <summary>
        /// Lookups by tag take a lanroraTag string rather than a profile.
        /// </summary>
        PlayerProfile GetFriend(string lanroraTag);
        List<PlayerProfile> GetIncomingFriendRequests();
        List<PlayerProfile> GetOutgoingFriendRequests();

        void FetchFriendRequests();
        /// <summary>
        /// Takes the same tag string as GetFriend.
        /// </summary>
        bool IsRequestPending(string lanroraTag);
        
    }
}

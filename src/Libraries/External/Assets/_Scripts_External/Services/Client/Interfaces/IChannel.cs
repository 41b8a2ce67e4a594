/*
 * Channel contract with an identifier enum for public and private chat, internal notifications,
 * system messages and control data. Joining and processing history and here-now data are separate
 * calls, and properties report initialization, connection, presence and history receipt.
 */
using DraroZo.Avatar;

namespace DraroZo.Services.Client
{
    public enum ChannelIdentifier
    {
        PUBLIC_CHAT = 0,
        PRIVATE_CHAT = 1,

        INTERNAL_NOTIFICATIONS = 2,
        SYSTEM_MESSAGE = 3,

        CONTROL_DATA = 4
    }

    public interface IChannel
    {
        //--- Events ---
        event ChannelStatusHandler ChannelStatusChanged;

        //--- Properties ---
        bool IsInitialized { get; }
        bool HasChannelConnection { get; }
        bool HasPresence { get; }
        bool HistoryAndHereNowReceived { get; }
        string ChannelName { get; }

        //--- Control ---
        void ProcessJoin();
        void ProcessHistoryAndHereNow();
    }
}

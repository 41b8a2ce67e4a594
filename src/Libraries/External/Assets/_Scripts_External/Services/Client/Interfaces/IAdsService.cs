/*
 * Ad service contract: ShowAd takes an entry point and a reward and returns a bool, and AdWatched
 * reports an unknown, watched, skipped or failed status.
 */
using UnityEngine;

namespace DraroZo.Services.Client
{
    public enum AdViewStatus
    {
        UNKNOWN,

        WATCHED,
        SKIPPED,
        FAILED
    }

    //--- Events ---
    public delegate void AdEventHandler(AdViewStatus status);

    public interface IAdsService : IGameService, IService
    {
        //--- Events ---
        event AdEventHandler AdWatched;

        //--- Control ---
        bool ShowAd(string adEntryPoint, string adReward);
    }
}

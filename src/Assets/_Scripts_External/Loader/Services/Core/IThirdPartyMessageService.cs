/*
 * Game service that opens a messenger app and loads or saves data.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Services
{
    public interface IThirdPartyMessageService : IGameService
    {
        void OpenMessengerApp();

        void LoadData();
        void SaveData();
    }
}

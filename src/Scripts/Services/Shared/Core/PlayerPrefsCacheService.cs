using System;
using DraroZo.Services.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace DraroZo.Services.Shared.Core {
    public class PlayerPrefsCacheService : BaseService, ICacheService {
        public PlayerPrefsCacheService() {
        }

        public event CacheEventHandler CacheCleared;

        public override void Initialize() {
            _status = ServiceStatus.ONLINE;
        }

        public override void GoOnline() {
        }

        public override void GoOffline() {
        }

        public override Type GetIType() {
            return typeof(ICacheService);
        }

        /// <summary>
        /// Serializes the data of type T into the cache using JSON serialization.
        /// </summary>
        /// <param name="fileName">The name the serialized file should have</param>
        /// <param name="data">The data that should be serialized</param>
        /// <typeparam name="T">The type of data that should be serialized</typeparam>
        public bool WriteToCache<T>(string fileName, T data) {
            try {
                string json = JsonConvert.SerializeObject(data);

                PlayerPrefs.SetString(fileName, json);

                if (GameConfig.DebugAllFlag) {
                    Debug.Log(string.Format("PlayerPrefsCacheService -- Writing to Cache successful, file name: {0}", fileName));
                }
                return true;
            } catch (Exception ex) {
                Debug.LogError(string.Format("PlayerPrefsCacheService -- Failed to Write to Cache. File Name: {0}, Exception: {1}",
                                             fileName, ex));
                return false;
            }
        }

        /// <summary>
        /// Reads the data of type T from the cache.
        /// </summary>
        /// <param name="fileName">The name of the file name that should be read from cache</param>
        /// <typeparam name="T">The type of data that should be read</typeparam>
        public T ReadFromCache<T>(string fileName) {
            try {
                if(!PlayerPrefs.HasKey(fileName)) {
                    return default(T);
                }

                return JsonConvert.DeserializeObject<T>(PlayerPrefs.GetString(fileName));
            } catch (Exception ex) {
                Debug.LogError(string.Format("PlayerPrefsCacheService -- Failed to Read from Cache, File Name {0}, Exception: {1}", 
                                             fileName, ex));
                return default(T);
            }
        }

        /// <summary>
        /// Deletes the file with the specified name from cache.
        /// </summary>
        public void DeleteFromCache(string fileName) {
            if(PlayerPrefs.HasKey(fileName)) {
                try {
                    PlayerPrefs.DeleteKey(fileName);

                    if (GameConfig.DebugAllFlag) {
                        Debug.Log(string.Format("BinaryCacheService -- {0} was successfully deleted from cache", fileName));
                    }
                } catch (Exception ex) {
                    Debug.LogError(string.Format("BinaryCacheService -- Failed to delete {0} from cache, exception: {1}", fileName, ex));
                }
            }
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearCache() {
            try {
                // Here I delete the player prefs manually instead of calling PlayerPrefs.DeleteAll()
                // because we need to save the "stay logged in" flag and the user's session ticket
                PlayerPrefs.DeleteKey("HomeTown");
                PlayerPrefs.DeleteKey("PlayerData");
                PlayerPrefs.DeleteKey("PlayerProfile");
                PlayerPrefs.DeleteKey("BotMessages");
                PlayerPrefs.DeleteKey("Store");
                PlayerPrefs.DeleteKey("Notifications");
                PlayerPrefs.DeleteKey("Config");

                if (GameConfig.DebugAllFlag) {
                    Debug.Log("PlainTextCacheService -- Cache cleared");
                }

                // Cache Cleared Event
                if (CacheCleared != null) {
                    CacheCleared();
                }
            } catch (Exception ex) {
                Debug.LogError(string.Format("PlainTextCacheService -- Failed to clear cache, exception: {0}", ex));
            }
        }
    }

}

using System;
using System.IO;
using DraroZo.Services.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace DraroZo.Services.Shared.Core {
    public class PlainTextCacheService : BaseService, ICacheService {
        private const string FILE_EXTENSION = "json";

        public PlainTextCacheService() {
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
                if (!Directory.Exists(CacheFileNames.CachePath)) {
                    Directory.CreateDirectory(CacheFileNames.CachePath);
                }

                string json = JsonConvert.SerializeObject(data);

                var path = Path.Combine(CacheFileNames.CachePath,
                                        string.Format("{0}.{1}", fileName, FILE_EXTENSION));

                File.WriteAllText(path, json);

                if (GameConfig.DebugAllFlag) {
                    Debug.Log(string.Format("PlainTextCacheService -- Writing to Cache successful, path: {0}", path));
                }

                return true;
            } catch (Exception ex) {
                Debug.LogError(string.Format("PlainTextCacheService -- Failed to Write to Cache. File Name: {0}, Exception: {1}",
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
                var path = Path.Combine(CacheFileNames.CachePath,
                                        string.Format("{0}.{1}", fileName, FILE_EXTENSION));

                if(!File.Exists(path)) {
                    return default(T);
                }

                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            } catch (Exception ex) {
                Debug.LogError(string.Format("PlainTextCacheService -- Failed to Read from Cache, File Name {0}, Exception: {1}", 
                                             fileName, ex));
                return default(T);
            }
        }

        /// <summary>
        /// Deletes the file with the specified name from cache.
        /// </summary>
        public void DeleteFromCache(string fileName) {
            var path = Path.Combine(CacheFileNames.CachePath,
                                    string.Format("{0}.{1}", fileName, FILE_EXTENSION));

            if(File.Exists(path)) {
                try {
                    File.Delete(path);

                    if (GameConfig.DebugAllFlag) {
                        Debug.Log(string.Format("PlainTextCacheService -- {0} was successfully deleted from cache", path));
                    }
                } catch (Exception ex) {
                    Debug.LogError(string.Format("PlainTextCacheService -- Failed to delete {0} from cache, exception: {1}", path, ex));
                }
            }
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearCache() {
            if(Directory.Exists(CacheFileNames.CachePath)) {
                try {
                    var files = Directory.GetFiles(CacheFileNames.CachePath);
                    foreach(var file in files) {
                        File.Delete(file);
                    }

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

}

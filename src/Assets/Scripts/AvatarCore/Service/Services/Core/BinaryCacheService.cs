/*
 * Stores any object as JSON text in its own ".data" file under one cache directory, and reads,
 * deletes or wipes those files later. Write, read and delete build the file path from the given
 * name in the same way, so a name used to write is the name used to read or delete. No failure
 * reaches the caller: a failed write returns false, a failed read returns the type's default, and
 * failed deletes or clears are only logged. Initialize marks the service online at once, and going
 * online or offline does nothing. Clearing raises CacheCleared only when every file was deleted.
 */
using UnityEngine;

using System;
using System.IO;

using Newtonsoft.Json;

namespace DraroZo.Services.Shared.Core
{
    using Utils;

    public class BinaryCacheService : BaseService, ICacheService
    {
        /// <summary>
        /// Added after a dot to every cache name, so "profile" becomes "profile.data" in the cache
        /// directory.
        /// </summary>
        private const string FILE_EXTENSION = "data";

        #region Public Methods

        public BinaryCacheService()
        {
        }

        public override void Initialize()
        {
            _status = ServiceStatus.ONLINE;
        }

        public override void GoOnline()
        {
            
        }

        public override void GoOffline()
        {
            
        }

        public override Type GetIType()
        {
            return typeof(ICacheService);
        }

        /// <summary>
        /// Serializes data with Json.NET and replaces any file of the same name. Returns true on
        /// success, or false after logging the exception. The cache directory is created here on
        /// first use.
        /// </summary>
        public bool WriteToCache<T>(string fileName, T data)
        {
            bool outcome;

            FileStream file = null;

            try
            {
                if (!Directory.Exists(CacheFileNames.CachePath))
                {
                    Directory.CreateDirectory(CacheFileNames.CachePath);
                }

                string serializedJSON = JsonConvert.SerializeObject(data);

                string filePath = Path.Combine(CacheFileNames.CachePath, string.Format("{0}.{1}", fileName, FILE_EXTENSION));

                // File.Create truncates an existing file, so a shorter payload leaves no bytes
                // from the older file behind.
                file = File.Create(filePath);

                StreamWriter writer = new StreamWriter(file);
                writer.Write(serializedJSON);
                // Pushes the writer's buffered text into the stream before the finally block
                // closes it; without this the file could end up empty or cut short.
                writer.Flush();
                if(GameConfig.DebugAllFlag)
                {
                    Debug.Log(string.Format("BinaryCacheService -- Writing to Cache successful, path: {0}", filePath));
                }
                outcome = true;
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("BinaryCacheService -- Failed to Write to Cache. File Name: {0}, Exception: {1}", fileName, e.ToString()));
                outcome = false;
            }
            finally
            {
                // file is still null when the failure came before File.Create, for example during
                // serialization, so the check keeps Close from throwing again.
                if (file != null)
                {
                    file.Close();
                }
            }

            return outcome;
        }

        /// <summary>
        /// A missing file and a failed read or parse both give default(T), so the caller cannot
        /// tell them apart: null for a reference type, 0 for an int.
        /// </summary>
        public T ReadFromCache<T>(string fileName)
        {
            FileStream file = null;
            T data = default(T);
            try
            {

                string filePath = Path.Combine(CacheFileNames.CachePath, string.Format("{0}.{1}", fileName, FILE_EXTENSION));

                if (!File.Exists(filePath))
                {
                    // The finally block still runs on this return, with file still null.
                    return default(T);
                }

                file = File.Open(filePath, FileMode.Open);
                StreamReader reader = new StreamReader(file);
                string serializedJSON = reader.ReadToEnd();
                data = JsonConvert.DeserializeObject<T>(serializedJSON);
            }
            catch (Exception exception)
            {
                Debug.LogError(string.Format("BinaryCacheService -- Failed to Read from Cache, File Name {0}, Exception: {1}", fileName, exception.ToString()));
                data = default(T);
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                }
            }
            return data;
        }

        /// <summary>
        /// Does nothing when the file does not exist; a failed delete is logged and not thrown.
        /// </summary>
        public void DeleteFromCache(string fileName)
        {
            string filePath = Path.Combine(CacheFileNames.CachePath, string.Format("{0}.{1}", fileName, FILE_EXTENSION));

            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                    if (GameConfig.DebugAllFlag)
                    {
                        Debug.Log(string.Format("BinaryCacheService -- {0} was successfully deleted from cache", filePath));
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogError(string.Format("BinaryCacheService -- Failed to delete {0} from cache, exception: {1}", filePath, exception.ToString()));
                }
            }
        }

        /// <summary>
        /// Raised with no arguments after ClearCache has deleted the files.
        /// </summary>
        public event CacheEventHandler CacheCleared;

        /// <summary>
        /// Deletes only the files directly in the cache directory and leaves subdirectories alone.
        /// If the directory is missing, nothing happens and the event is not raised.
        /// </summary>
        public void ClearCache()
        {
            if (Directory.Exists(CacheFileNames.CachePath))
            {
                try
                {
                    string[] files = Directory.GetFiles(CacheFileNames.CachePath);
                    foreach (string file in files)
                    {
                        // If any delete throws, the loop stops, the remaining files stay, and
                        // CacheCleared is skipped.
                        File.Delete(file);
                    }

                    if (GameConfig.DebugAllFlag)
                    {
                        Debug.Log("BinaryCacheService -- Cache cleared");
                    }

                    if(CacheCleared != null)
                    {
                        CacheCleared();
                    }
                }
                catch(Exception exception)
                {
                    Debug.LogError(string.Format("BinaryCacheService -- Failed to clear cache, exception: {0}", exception.ToString()));
                }
            }
        }

        #endregion
    }
}

/*
 * Fetches remote data by kind and reports it through the CloudDataReceived event.
 * FetchDataFromCloud maps the identifier to a URL and starts DownloadFromURL as a coroutine on the
 * main thread. The coroutine waits on a WWW request and raises the event with the response text
 * and a success flag. Initialize marks the service online at once, and going online or offline
 * does nothing.
 */
using System;
using DraroZo.Services.Utils;
using UnityEngine;

namespace DraroZo.Services.Client.Core
{
    public class CloudDataService : BaseService, ICoreService
    {
        public delegate void CloudDataEventHandler (CloudDataIdentifier dataType, string serializedData, bool success);

        public event CloudDataEventHandler CloudDataReceived;

        public override void Initialize ()
        {
            ChangeStatus (ServiceStatus.ONLINE);
        }

        public override void GoOnline ()
        {

        }

        public override void GoOffline ()
        {

        }

        public override Type GetIType ()
        {
            return typeof (CloudDataService);
        }

        /// <summary>
        /// Only CONFIG has a URL here; any other identifier leaves url null, which the coroutine
        /// reports as a failed event rather than an exception.
        /// </summary>
        public void FetchDataFromCloud (CloudDataIdentifier dataType)
        {
            string url = null;
            switch (dataType)
            {
                case CloudDataIdentifier.CONFIG:
                    url = GameConfig.ConfigApiEndpoint;
                    break;
            }
            ThreadDispatcher.ExecuteCoroutineOnMainThread (DownloadFromURL (dataType, url));
        }

        private System.Collections.IEnumerator DownloadFromURL (CloudDataIdentifier dataType, string url)
        {
            if (string.IsNullOrEmpty (url))
            {
                Debug.LogError ("CloudDataService -- Unable to download, provider URL is null or empty");
                // Raising an event with no subscribers would throw a NullReferenceException, hence
                // the null check here and below.
                if (CloudDataReceived != null)
                {
                    CloudDataReceived (dataType, null, false);
                }
                yield break;
            }

            WWW www = new WWW(url);
            yield return www;

            string response = null;

            if (string.IsNullOrEmpty(www.error))
            {
                response = www.text;
                Debug.Log(string.Format("CloudDataService -- Download data (type) {0} from URL {1}, received response: {2}", dataType, url, response));
            }
            else
            {
                Debug.LogError(string.Format("CloudDataService -- Failed to download data (type {0}) from URL {1}, received error: {2}", dataType, url, www.error));
            }

            if (CloudDataReceived != null)
            {
                // Success is judged only by the absence of an error, so an empty body with no
                // error still counts as success; on error the text is not read and response stays
                // null.
                CloudDataReceived (dataType, response, string.IsNullOrEmpty (www.error));
            }
        }
    }
}

/*
 * After waiting one frame, requests an OBB fetch when an expansion path exists but no main OBB is
 * found in it, then starts loading build index 1 asynchronously without waiting for the fetch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DraroZo.Avatar {
	public class PreloadScene : MonoBehaviour {
		private void Start() {
			StartCoroutine(LoadLoadingSceneRoutine());
		}

		private IEnumerator LoadLoadingSceneRoutine() {
			yield return null;

			string expPath = GooglePlayDownloader.GetExpansionFilePath();
			if (!string.IsNullOrEmpty(expPath)) {
				string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
				if (string.IsNullOrEmpty(mainPath)) {
					GooglePlayDownloader.FetchOBB();
				}
			}

			SceneManager.LoadSceneAsync(1);
		}
	}
}

/*
 * Shows characters in a 3D view seen through a render camera. Init stores the spawn point rotation
 * and builds a lookup of hidden instances, one per character id, parented to the spawn point. It
 * also finds a child camera if none is assigned and remembers its orthographic size as a fallback.
 * ShowCharacter hides the current character, activates the requested one and applies that entry's
 * camera size, then resets the rotation. Rotation calls act on the spawn point, so they turn
 * whichever character is shown.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public class Character3DView : AvatarMonoBehaviour
	{
		[SerializeField]
		private Camera _renderCam = null;

		[SerializeField]
		private Character3DViewItem[] _characterPrefabs;

		[SerializeField]
		private Transform _spawnPoint;

		private GameObject _currentlyShownCharacter;
		private Dictionary<CharacterIdentifier, Character3DViewItem> _characterLookup;
		private CharacterIdentifier _currentlyShownCharacterId;
		/// <summary>
		/// Used whenever an entry's OrthographicSize is zero or negative.
		/// </summary>
		private float _fallbackOrthographicSize;
		private Quaternion _initialRotation;

		public Camera RenderCam  => _renderCam;

		#region public methods
		/// <summary>
		/// Initializes the avatar object
		/// </summary>
		public void Init()
		{
			if (_spawnPoint != null)
			{
				// Captured before PopulateLookup because instances are spawned with the spawn
				// point's current rotation.
				_initialRotation = _spawnPoint.rotation;
			}

            PopulateLookup();

            if (_renderCam == null)
            {
                _renderCam = GetComponentInChildren<Camera>();
                if (_renderCam == null)
                {
                    Debug.LogError("Character3DView -- Missing RenderCamera. Self-destructing");
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
            }
            _fallbackOrthographicSize = _renderCam.orthographicSize;
        }

        public GameObject ShowCharacter(CharacterIdentifier characterId)
        {
            // A repeated request for the same id returns early, so its rotation is not reset.
            if(_currentlyShownCharacterId == characterId)
            {
                return _currentlyShownCharacter;
            }

            if (_characterLookup == null)
            {
                PopulateLookup();
            }

            _currentlyShownCharacter.SetGameObjectActive(false);
            // For an id that is not in the lookup, the previous character stays hidden but is
            // still the one returned.
            if (_characterLookup.ContainsKey(characterId))
            {
                _currentlyShownCharacter = _characterLookup[characterId].CharacterObject;
                _currentlyShownCharacterId = characterId;
                // Example: an entry size of 2.5 is used as is, while 0 falls back to the camera's
                // size captured in Init.
                _renderCam.orthographicSize =
                    _characterLookup[characterId].OrthographicSize > 0f ? 
                    _characterLookup[characterId].OrthographicSize : _fallbackOrthographicSize;
                _currentlyShownCharacter.SetGameObjectActive(true);
            }

            ResetRotation();
            return _currentlyShownCharacter;
		}

		/// <summary>
		/// Rotates the selected avatar
		/// </summary>
		/// <param name="rotation">Euler</param>
        public void RotateCharacter(Vector3 rotation)
        {
			if (_spawnPoint != null)
			{
				_spawnPoint.Rotate(rotation);
			}
        }

		/// <summary>
		/// Resets the rotation of the displayed avatar
		/// </summary>
		public void ResetRotation()
		{
			if (_spawnPoint != null)
			{
				_spawnPoint.rotation = _initialRotation;
			}
		}
		#endregion public methods

		//---------------------------------------------------------------------

		#region private methods
		private void PopulateLookup()
        {
            // Builds the lookup once only; ShowCharacter may trigger this before Init has run.
            if (_characterLookup != null)
            {
                return;
            }

            _characterLookup = new Dictionary<CharacterIdentifier, Character3DViewItem>();
			// Without a spawn point the lookup stays empty, so no id is ever found.
			if (_spawnPoint == null)
			{
				return;
			}

			foreach (Character3DViewItem characterPrefab in _characterPrefabs)
            {
                // The first entry per id wins; later duplicates and entries without an object are
                // skipped.
                if (characterPrefab == null || characterPrefab.CharacterObject == null || _characterLookup.ContainsKey(characterPrefab.CharacterId))
                {
                    continue;
                }

                GameObject characterObject = GameObject.Instantiate(characterPrefab.CharacterObject, 
					_spawnPoint.position + Vector3.up * characterPrefab.VerticalOffset, _spawnPoint.rotation);
				characterObject.SetParent(_spawnPoint, true);
				characterObject.SetGameObjectActive(false);
                // Replaces the entry's prefab reference with the spawned instance, which the
                // lookup then shows and hides.
                characterPrefab.CharacterObject = characterObject;

                _characterLookup.Add(characterPrefab.CharacterId, characterPrefab);
            }

            // Starting at NONE keeps the first request for a real id from hitting the early return
            // in ShowCharacter.
            _currentlyShownCharacterId = CharacterIdentifier.NONE;
		}
		#endregion private methods
	}

	/// <summary>
	/// One configured character; OrthographicSize of zero or below means use the camera's fallback
	/// size.
	/// </summary>
	[Serializable]
	public class Character3DViewItem
	{
		public CharacterIdentifier 		CharacterId;
		public GameObject				CharacterObject;
		public float					OrthographicSize;
		public float					VerticalOffset;
	}
}

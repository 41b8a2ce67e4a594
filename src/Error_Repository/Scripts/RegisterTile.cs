/*
 * Retries every frame to register this tile's position with the tile map controller. On success it
 * passes the tile to the parent AreaHandler, or unlocks it when there is none, and removes itself.
 */
using UnityEngine;

namespace DraroZo.Avatar {
	[RequireComponent(typeof(TileGenerator))]
	public class RegisterTile : AvatarMonoBehaviour {
		[SerializeField]
		private bool _occupied;

		private TileGenerator _tileGenerator;
		private AreaHandler _areaHandler;

		private void Start() {
			_tileGenerator = GetComponent<TileGenerator>();
			_areaHandler = GetComponentInParent<AreaHandler>();
		}

		private void Update() {
			if (_tileMapController != null) {
				int areaId = _areaHandler != null ? _areaHandler.AreaId : -1;
				if(_tileMapController.RegisterTile(transform.position, _tileGenerator, areaId)) {
					if(_areaHandler != null) {
						_areaHandler.RegisterTile(_tileGenerator);
					} else {
						_tileGenerator.TileLocked = false;
					}

					// Destroys only this component, not the tile, which stops the per-frame
					// retries.
					Destroy(this);
				}
			}
		}
	}
}

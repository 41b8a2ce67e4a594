/*
 * Tracks whether one town area is unlocked and applies that state to everything tied to it. Awake
 * reads the state from the level instance service and subscribes to its unlock event, and Start
 * registers the area with the tile map controller and sets the toggleable objects. Tiles,
 * spawnpoints and expansion area objects register themselves and get the current state at once.
 * When the unlock event names this area, every known tile is unlocked, the objects are switched
 * and AreaStatusChanged is raised. OnDestroy drops the subscription and the registration.
 */
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// A lockable area of the town: the tiles, spawnpoints and expansion area objects under it register with it, and it
    /// keeps them locked (tiles unusable, expansion area shown) until the area is unlocked in the current level instance.
    /// </summary>
    public class AreaHandler : AvatarMonoBehaviour
    {
        #region Fields

        [SerializeField]
        private int _areaId;

        [Header("Toggleable Objects")]
        [SerializeField]
        private GameObject[] _lockedObjects;

        [SerializeField]
        private GameObject[] _unlockedObjects;

        /// <summary>
        /// Starts false, so an area stays locked when there is no level instance service. Here it
        /// only ever goes from false to true, and no code path locks the area again.
        /// </summary>
        protected bool _areaUnlocked;

        private readonly List<TileGenerator> _tiles = new List<TileGenerator>();
        private readonly List<Spawnpoint> _spawnpoints = new List<Spawnpoint>();
        private readonly List<ExpansionArea> _expansionAreaObjects = new List<ExpansionArea>();
        /// <summary>
        /// Set only when Start registered the area, so OnDestroy unregisters only what was
        /// registered.
        /// </summary>
        private bool _registered;

        #endregion

        #region Properties

        /// <summary>
        /// Raised once, on the switch from locked to unlocked, with this area as the argument.
        /// </summary>
        public event AreaEventHandler AreaStatusChanged;

        public int AreaId
        {
            get { return _areaId; }
        }

        public bool AreaUnlocked
        {
            get { return _areaUnlocked; }
        }

        /// <summary>
        /// This is the internal list itself, so changes a caller makes to it affect this area.
        /// </summary>
        public List<TileGenerator> Tiles
        {
            get { return _tiles; }
        }

        #endregion

        #region Unity Methods

        protected virtual void Awake()
        {
            if (_levelInstanceService != null)
            {
                _areaUnlocked = _levelInstanceService.IsAreaUnlocked(_areaId);
                _levelInstanceService.AreaUnlocked += OnAreaUnlocked;
            }
        }

        protected virtual void Start()
        {
            if (_tileMapController != null)
            {
                _tileMapController.RegisterArea(this);
                _registered = true;
            }

            HandleToggleableObjects();
        }

        protected virtual void OnDestroy()
        {
            if (_levelInstanceService != null)
            {
                _levelInstanceService.AreaUnlocked -= OnAreaUnlocked;
            }

            if (_registered && _tileMapController != null)
            {
                _tileMapController.UnregisterArea(this);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A tile that registers twice is stored once, but its lock state is set on every call, so
        /// it always matches the area at that moment.
        /// </summary>
        public virtual void RegisterTile(TileGenerator tileGenerator)
        {
            if (tileGenerator == null)
            {
                return;
            }

            if (!_tiles.Contains(tileGenerator))
            {
                _tiles.Add(tileGenerator);
            }

            tileGenerator.TileLocked = !_areaUnlocked;
        }

        public virtual void RegisterSpawnpoint(Spawnpoint spawnpoint)
        {
            if (spawnpoint != null && !_spawnpoints.Contains(spawnpoint))
            {
                _spawnpoints.Add(spawnpoint);
            }
        }

        /// <summary>
        /// An expansion area object is shown while the area is locked and hidden once it is
        /// unlocked.
        /// </summary>
        public virtual void RegisterExpansionAreaObject(ExpansionArea expansionArea)
        {
            if (expansionArea == null)
            {
                return;
            }

            if (!_expansionAreaObjects.Contains(expansionArea))
            {
                _expansionAreaObjects.Add(expansionArea);
            }

            GameObjectUtils.SetGameObjectActive(expansionArea.gameObject, !_areaUnlocked);
        }

        /// <summary>
        /// Shows what belongs to the current lock state of the area and hides the rest
        /// </summary>
        public void HandleToggleableObjects()
        {
            SetObjectsActive(_lockedObjects, !_areaUnlocked);
            SetObjectsActive(_unlockedObjects, _areaUnlocked);

            foreach (ExpansionArea expansionArea in _expansionAreaObjects)
            {
                if (expansionArea != null)
                {
                    GameObjectUtils.SetGameObjectActive(expansionArea.gameObject, !_areaUnlocked);
                }
            }
        }

        #endregion

        #region Private Methods

        private void OnAreaUnlocked(int areaId)
        {
            // Events for other areas, and repeats for an area that is already unlocked, stop here.
            // This keeps the tile loop and AreaStatusChanged from running twice.
            if (areaId != _areaId || _areaUnlocked)
            {
                return;
            }

            _areaUnlocked = true;

            foreach (TileGenerator tile in _tiles)
            {
                if (tile != null)
                {
                    tile.TileLocked = false;
                }
            }

            // This runs after the tiles are unlocked, so listeners to AreaStatusChanged see both
            // the tiles and the objects in their unlocked state.
            HandleToggleableObjects();

            if (AreaStatusChanged != null)
            {
                AreaStatusChanged(this);
            }
        }

        private static void SetObjectsActive(GameObject[] objects, bool active)
        {
            // An array left unset in the inspector is skipped.
            if (objects == null)
            {
                return;
            }

            foreach (GameObject obj in objects)
            {
                GameObjectUtils.SetGameObjectActive(obj, active);
            }
        }

        #endregion
    }
}

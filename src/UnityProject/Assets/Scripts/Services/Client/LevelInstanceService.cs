/*
 * Keeps the client's copy of the town the player is in, plus a second reference to their home
 * town, answers queries about its buildings, NPCs, items, tiles and other objects, and turns edits
 * into server requests. Add, Update and Remove methods never touch the copy: they pack parameters,
 * mostly as JSON strings, and send them through SendTownUpdateRequest. The copy changes only when
 * a Town message reaches HandleMessage and ProcessTownUpdateEvent applies it. The Change methods
 * raise InstanceChangeBegan, record a visit and join a session, while OnSessionInfoReceived swaps
 * in the new town, type, permissions and owner.
 */
using DraroZo.Avatar;
using DraroZo.Avatar.Events;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Rest.API.Api;
using DraroZo.Services.Shared;
using DraroZo.Services.Utils;
using DraroZo.Server;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Services.Client
{
    /// <summary>
    /// GetIType registers the service under IInstanceService, and the LinkService overloads
    /// declared by the IRequireService interfaces hand it its dependencies. Any of those can still
    /// be null if linking has not happened, which is why the methods below check a dependency
    /// before using it.
    /// </summary>
    public class LevelInstanceService : BaseService, IInstanceService
        , IRequireService<PlayerDataService>
        , IRequireService<INotificationService>
        , IRequireService<BaseGameConfigurationService>
        , IRequireService<GameEventService>
        , IRequireService<IFriendsService>
        , IRequireService<ServerProxyService>
        , IRequireServerAccess
        , IRequireSessionInfo
    {
        /// <summary>
        /// Signatures for the static events below. The change handler gets the type being left and
        /// the type being entered, the object handler gets the removed building's unique id, and
        /// the harvestable handler gets the state received from the server, which may be null.
        /// </summary>
        public delegate void InstanceChangeEventHandler(InstanceType oldInstanceType, InstanceType newInstanceType);
        public delegate void InstanceObjectEventHandler(long uniqueId);
        public delegate void HarvestableEventHandler(HarvestableStateData harvestable);

        /// <summary>
        /// Every query without fromHomeInstance reads this town, and every received Town event
        /// writes to it. _homeInstance is only assigned from it when session info says HOME, so
        /// while the player is home both fields refer to the same object and each event updates
        /// both.
        /// </summary>
        private LevelInstance _currentInstance;
        /// <summary>
        /// Keeps the home town after the player leaves it, so notifications and fromHomeInstance
        /// queries still work while visiting elsewhere. It stays null until the first HOME session
        /// info with town data arrives.
        /// </summary>
        private LevelInstance _homeInstance;

        private PlayerDataService _playerDataService;
        private BaseGameConfigurationService _config;
        private GameEventService _events;
        private IFriendsService _friendsService;
        private ServerProxyService _serverProxy;

        /// <summary>
        /// Both start as own-home values and are only replaced by OnSessionInfoReceived, so before
        /// the first session info the service reports OWN permissions in a HOME instance.
        /// </summary>
        private PermissionsType _currentPermissions = PermissionsType.OWN;
        private InstanceType _currentInstanceType = InstanceType.HOME;
        /// <summary>
        /// Owner of the current instance, taken from session info. IsPlayerInSameInstance compares
        /// its LanroraTag with a location id, and it stays null until session info supplies one.
        /// </summary>
        private PlayerProfile _ownerProfile;

        /// <summary>
        /// The one message code HandleMessage acts on; any other code passed to it is only logged
        /// as an error.
        /// </summary>
        private readonly AvatarMessageCode[] _messageCodes = new AvatarMessageCode[] { AvatarMessageCode.Town };

        /// <summary>
        /// Created in GoOnline and cleared in Initialize and GoOffline, so it is non-null only
        /// while the service is ONLINE.
        /// </summary>
        private TownApi _townApi;

        /// <summary>
        /// AreaUnlocked and TilesUpdated are per-object events. InstanceChangeBegan,
        /// BuildingRemoved and HarvestableUpdated are static, so their subscribers attach to the
        /// class itself and are reached no matter which service object raises them.
        /// </summary>
        public event InstanceAreaEventHandler AreaUnlocked;
        public static event InstanceChangeEventHandler InstanceChangeBegan;
        public event MultiTileEventHandler TilesUpdated;
        public static event InstanceObjectEventHandler BuildingRemoved;
        public static event HarvestableEventHandler HarvestableUpdated;

        #region IInstanceService Members and Helpers
        public PermissionsType CurrentPermissions { get { return _currentPermissions; } }
        public InstanceType CurrentInstanceType { get { return _currentInstanceType; } }
        public PlayerProfile OwnerProfile { get { return _ownerProfile; } }
        public AvatarMessageCode[] MessageCodes { get { return _messageCodes; } }

        /// <summary>
        /// Switches to the fixed NPC town. When the proxy is missing it logs an error and returns
        /// before raising any event. Otherwise it raises InstanceChangeBegan with NPC as the new
        /// type, records the visit if analytics are linked, and asks the proxy to join that
        /// session. The cached instance and type are left alone here; only OnSessionInfoReceived
        /// sets them.
        /// </summary>
        public void ChangeToNPCInstance()
        {
            if (_serverProxy == null)
            {
                Debug.LogError("LevelInstanceService -- Failed to Join Session, unable to access Proxy Service");
                return;
            }

            if (InstanceChangeBegan != null)
            {
                InstanceChangeBegan(_currentInstanceType, InstanceType.NPC);
            }

            //
            // Record that we joined a town for analytic reasons
            //
            if (_events == null)
            {
                Debug.LogWarning("LevelInstanceService -- Unable to access GameEventService");
            }
            else
            {
                // The location label and id are fixed literals. The id has to match the one joined
                // below and the one IsPlayerInSameInstance checks in its NPC case; otherwise the
                // visit record and the same-instance test refer to different towns.
                _events.RecordTownVisit("sarahTown", "SARAH#1000");
            }

            _serverProxy.JoinSession("SARAH#1000");
        }

        /// <summary>
        /// Returns home. Unlike the other Change methods, it raises InstanceChangeBegan and
        /// restores _currentInstance before it checks the proxy. Even without a proxy, queries
        /// therefore switch back to the cached home town, while _currentInstanceType keeps its old
        /// value until session info arrives.
        /// </summary>
        public void ChangeToHomeInstance()
        {
            if (InstanceChangeBegan != null)
            {
                InstanceChangeBegan(_currentInstanceType, InstanceType.HOME);
            }

            if (_homeInstance != null)
            {
                // Pointing the current instance at the cached home town lets queries answer from
                // home data straight away. The next session info that carries town data replaces
                // it with a newly converted copy.
                _currentInstance = _homeInstance;
            }
            else
            {
                Debug.LogError("LevelInstanceService -- HomeInstance is null when returning Home, panic!");
            }

            //
            // Record that we joined a town for analytic reasons
            //
            if (_playerDataService != null)
            {
                if (_events == null)
                {
                    Debug.LogWarning("LevelInstanceService -- Unable to access GameEventService");
                }
                else
                {
                    // The home visit is recorded under the player's own tag, so it needs
                    // PlayerDataService. Without that service nothing is recorded and an error is
                    // logged instead.
                    _events.RecordTownVisit("home", _playerDataService.LanroraTag);
                }
            }
            else
            {
                Debug.LogError("LevelInstanceService -- Unable to access PDS");
            }

            if (_serverProxy == null)
            {
                Debug.LogError("LevelInstanceService -- Failed to Join Session, unable to access Proxy Service");
                return;
            }
            // This service passes an empty owner id for the player's own town, the owner's id for
            // other towns, and a fixed id for the NPC town.
            _serverProxy.JoinSession(string.Empty);
        }

        /// <summary>
        /// Joins the shared area through ChangeInstance with the literal common id.
        /// IsPlayerInSameInstance matches the same id, ignoring case, when the type is COMMON.
        /// </summary>
        public void ChangeToCommonArea()
        {
            ChangeInstance("common");
        }

        /// <summary>
        /// Joins the town of the given owner id. ServiceUtils.IsPlayerTown picks both the announced
        /// type and the analytics label: a player town gives PUBLIC and playersTown, and anything
        /// else, such as the common id, gives COMMON and commonTown. With no proxy it returns early
        /// with an error and raises nothing.
        /// </summary>
        public void ChangeInstance(string instanceOwnerId)
        {
            if (_serverProxy == null)
            {
                Debug.LogError("LevelInstanceService -- Failed to Join Session, unable to access Proxy Service");
                return;
            }

            if (InstanceChangeBegan != null)
            {
                InstanceChangeBegan(_currentInstanceType, ServiceUtils.IsPlayerTown(instanceOwnerId) ? InstanceType.PUBLIC : InstanceType.COMMON);
            }

            //
            // Record that we joined a town for analytic reasons
            //
            if (_events == null)
            {
                Debug.LogWarning("LevelInstanceService -- Unable to access GameEventService");
            }
            else
            {
                string locationType = ServiceUtils.IsPlayerTown(instanceOwnerId) ? "playersTown" : "commonTown";
                _events.RecordTownVisit(locationType, instanceOwnerId);
            }

            _serverProxy.JoinSession(instanceOwnerId);
        }

        /// <summary>
        /// Tells whether a location id names the instance the player is in now. The checks run in
        /// order, each ignoring case: COMMON type with the common id, then NPC type with the fixed
        /// NPC id, then the owner profile's tag. Example: in a PUBLIC town whose owner's tag
        /// differs from the given id only in letter case, the first two checks fail and the third
        /// returns true. With no owner profile and neither special case, the result is false.
        /// </summary>
        public bool IsPlayerInSameInstance(string locationId)
        {
            bool inSame = false;

            if (_currentInstanceType == InstanceType.COMMON && string.Equals(locationId, "common", StringComparison.OrdinalIgnoreCase))
            {
                inSame = true;
            }
            else if (_currentInstanceType == InstanceType.NPC && string.Equals(locationId, "SARAH#1000", StringComparison.OrdinalIgnoreCase))
            {
                inSame = true;
            }
            else if (_ownerProfile != null && string.Equals(locationId, _ownerProfile.LanroraTag, StringComparison.OrdinalIgnoreCase))
            {
                inSame = true;
            }

            return inSame;
        }
        #endregion //IInstanceService


        /// <summary>
        /// Handler that LinkService adds to the notification service. It appends one local
        /// notification per home-town building that is being built, upgraded or producing, and one
        /// per NPC waiting out a quest prewarm, always reading the home town rather than the
        /// current one. Each delay is start time plus duration minus UtcNow, in whole seconds. A
        /// missing home town or config aborts the whole scan; a missing piece of data for one
        /// object only skips that object.
        /// </summary>
        private void OnRegisterLocalNotifications(ref List<LocalNotificationTuple> notifications)
        {

            if (_homeInstance == null)
            {
                Debug.LogError("Fatal Error -- No Home instance available");
                return;
            }

            if (_config == null)
            {
                Debug.LogError("Fatal Error -- No Config Service available");
                return;
            }

            BuildingConfigData building;
            BuildingLevelConfigData currentLevel, nextLevel;
            // A building yields at most one notification. Construction is checked first, then
            // upgrading, then operating with a current production, so a building in several of
            // these states gets only the first matching entry.
            foreach (BuildingStateData bsData in _homeInstance.Buildings.Values)
            {
                building = _config.GetBuilding(bsData.BuildingId);
                if (building == null)
                {
                    Debug.LogError(string.Format("No Building data found for building {0}", bsData.UniqueId));
                    continue;
                }

                currentLevel = building.GetLevel(bsData.Level);
                if (currentLevel == null)
                {
                    Debug.LogError(string.Format("No Building level data found for building {0} (Level {1}", building.Name, bsData.Level));
                    continue;
                }

                // The next level is looked up before the branch because the upgrade duration is
                // the construction time of the level being reached. It is null at the last
                // configured level, and the upgrade branch then skips the building with an error.
                nextLevel = building.GetLevel(bsData.Level + 1);

                float time;
                if (bsData.IsStateActive(BuildingStateIdentifier.UNDER_CONSTRUCTION))
                {
                    if (!currentLevel.GetStat(BuildingStatIdentifier.CONSTRUCTION_TIME, out time))
                    {
                        Debug.LogError(string.Format("Unable to register notification -- No Construction time available for building {0} (level {1})", building.Name, bsData.Level));
                        continue;
                    }

                    // Example: construction started at 12:00:00 UTC with a construction time of
                    // 900 seconds, and it is now 12:05:00 UTC. That gives 12:15:00 minus 12:05:00,
                    // so SecondsToFiring is 600. If the end time has already passed the value is
                    // negative, and the cast to int drops the fractional part toward zero.
                    notifications.Add(new LocalNotificationTuple() {
                        NotificationMessage = string.Format("{0}'s construction is finished", building.Name),
                        SecondsToFiring = (int)bsData.GetStateStartTime(BuildingStateIdentifier.UNDER_CONSTRUCTION).AddSeconds(time).Subtract(DateTime.UtcNow).TotalSeconds,
                        IgnoreInterval = false
                    });
                }
                else if (bsData.IsStateActive(BuildingStateIdentifier.UPGRADING))
                {
                    // The duration comes from the next level's construction time and the message
                    // names Level + 1, which fits a building record that still holds the level
                    // being upgraded from.
                    if (nextLevel == null || !nextLevel.GetStat(BuildingStatIdentifier.CONSTRUCTION_TIME, out time))
                    {
                        Debug.LogError(string.Format("Unable to register notification -- No Upgrade time time available for building {0} (level {1})", building.Name, bsData.Level));
                        continue;
                    }

                    notifications.Add(new LocalNotificationTuple()
                    {
                        NotificationMessage = string.Format("{0} was upgraded to Level {1}", building.Name, bsData.Level + 1),
                        SecondsToFiring = (int)bsData.GetStateStartTime(BuildingStateIdentifier.UPGRADING).AddSeconds(time).Subtract(DateTime.UtcNow).TotalSeconds,
                        IgnoreInterval = false
                    });
                }
                else
                {
                    long productionId;
                    // CURRENT_PRODUCTION is stored as a long, but production config ids are int,
                    // hence the cast below. The production's duration counts from the moment the
                    // OPERATING state started.
                    if (bsData.IsStateActive(BuildingStateIdentifier.OPERATING) && bsData.GetStateInfo(StateInfoIdentifier.CURRENT_PRODUCTION, out productionId))
                    {
                        ProductionConfigData productionData = _config.GetProductionData((int)productionId);
                        if (productionData == null)
                        {
                            Debug.LogError(string.Format("Unable to register notification -- No Production data found with ID {0}", productionId));
                            continue;
                        }

                        notifications.Add(new LocalNotificationTuple()
                        {
                            NotificationMessage = string.Format("{0} has finished production", building.Name),
                            SecondsToFiring = (int)bsData.GetStateStartTime(BuildingStateIdentifier.OPERATING).AddSeconds(productionData.ProductionTime).Subtract(DateTime.UtcNow).TotalSeconds,
                            IgnoreInterval = false
                        });
                    }
                }
            }
            
            // Quest reminders: for each NPC whose current behaviour is the prewarm, the firing
            // time is the latest prewarm start plus the stored prewarm time in seconds. NPCs in
            // any other behaviour are skipped silently. An NPC lacking either value or its config
            // is skipped with an error.
            NPCConfigData npcConfig;
            DateTime startTime;
            long prewarmTime;
            foreach (NPCStateData npcData in _homeInstance.NPCs.Values)
            {
                if (npcData.CurrentBehaviourId == NPCBehaviourIdentifier.QUEST_PREWARM)
                {
                    if (!npcData.GetLatestBehaviourStartTime(NPCBehaviourIdentifier.QUEST_PREWARM, out startTime)
                        || !npcData.GetNPCStateInfo(NPCStateInfoIdentifier.PREWARM_TIME, out prewarmTime))
                    {
                        Debug.LogError("Unable to register notification -- Not enough data to determing quest activation time");
                        continue;
                    }

                    npcConfig = _config.GetNPC(npcData.CharacterId);
                    if (npcConfig == null)
                    {
                        Debug.LogError(string.Format("Unable to register notification -- No NPC data available for ID {0}", npcData.CharacterId));
                        continue;
                    }

                    // Example: a prewarm that began 30 seconds ago with a stored prewarm time of
                    // 120 gives a notification firing in about 90 seconds.
                    notifications.Add(new LocalNotificationTuple()
                    {
                        NotificationMessage = string.Format("{0} has a new task for you!", npcConfig.Name),
                        SecondsToFiring = (int)startTime.AddSeconds(prewarmTime).Subtract(DateTime.UtcNow).TotalSeconds,
                        IgnoreInterval = false
                    });
                }
            }
        }

        /// <summary>
        /// Returns true only for control data from another player's profile that is still unread
        /// and not deleted. A null profile or the local player's own profile returns false before
        /// the read and deleted flags are looked at. It reads _playerDataService.Profile, so the
        /// player data service must already be linked.
        /// </summary>
        private bool ProcessInstanceControlData(InstanceControlData controlData)
        {
            //Ignore Request that this client handles (see Town Service and Messages for more context)
            if (controlData.PlayerProfile == null || controlData.PlayerProfile.Equals(_playerDataService.Profile))
            {
                return false;
            }

            if (!controlData.Unread || controlData.Deleted)
            {
                return false;
            }

            return true;
        }

        #region IGameService Members

        public void LinkService(PlayerDataService playerDataService)
        {
            _playerDataService = playerDataService;
        }

        public void LinkService(BaseGameConfigurationService config)
        {
            _config = config;
        }

        /// <summary>
        /// The notification service itself is not stored. Linking only subscribes
        /// OnRegisterLocalNotifications to its RegisterLocalNotifications event, so a null service
        /// leaves reminders unregistered, and linking the same service twice subscribes the handler
        /// twice.
        /// </summary>
        public void LinkService(INotificationService notificationService)
        {
            if (notificationService != null)
            {
                notificationService.RegisterLocalNotifications += OnRegisterLocalNotifications;
            }
        }

        public void LinkService(GameEventService events)
        {
            _events = events;
        }

        public void LinkService(IFriendsService friendsService)
        {
            _friendsService = friendsService;
        }

        public void LinkService(ServerProxyService serverProxy)
        {
            _serverProxy = serverProxy;
        }

        /// <summary>
        /// Resets to the OFFLINE starting point by assigning _status directly rather than going
        /// through ChangeStatus.
        /// </summary>
        public override void Initialize()
        {
            _townApi = null;

            _status = ServiceStatus.OFFLINE;
        }

        /// <summary>
        /// A second call while ONLINE returns before creating another TownApi. The API client is
        /// built from GameConfig.TownApiEndpoint before the status switches to ONLINE.
        /// </summary>
        public override void GoOnline()
        {
            if (_status == ServiceStatus.ONLINE) { return; }

            _townApi = new TownApi(GameConfig.TownApiEndpoint);

            ChangeStatus(ServiceStatus.ONLINE);
        }

        /// <summary>
        /// Mirror of GoOnline: it does nothing when already OFFLINE, and otherwise drops the API
        /// client before changing status.
        /// </summary>
        public override void GoOffline()
        {
            if (_status == ServiceStatus.OFFLINE) { return; }

            _townApi = null;

            ChangeStatus(ServiceStatus.OFFLINE);
        }

        /// <summary>
        /// Reports IInstanceService, not this concrete class, as the type the service stands for.
        /// </summary>
        public override Type GetIType()
        {
            return typeof(IInstanceService);
        }
        #endregion //IGameService

        #region IRequireSessionInfo Members

        /// <summary>
        /// Session info is applied only when it is valid and carries town data; otherwise every
        /// cached field keeps its previous value. The town data becomes a new LevelInstance that
        /// replaces _currentInstance, and it also becomes _homeInstance when the type is HOME, so a
        /// later visit elsewhere keeps the home copy. The owner profile is set to whatever the
        /// session info holds, null included.
        /// </summary>
        public void OnSessionInfoReceived(SessionInfo sessionInfo, bool initial)
        {
            if (sessionInfo.IsValid && sessionInfo.TownData != null)
            {
                _currentInstance = sessionInfo.TownData.ConvertToLevelInstance();
                _currentInstanceType = sessionInfo.InstanceType;
                _currentPermissions = sessionInfo.Permissions;
                if (_currentInstanceType == InstanceType.HOME)
                {
                    _homeInstance = _currentInstance;
                }
                _ownerProfile = sessionInfo.InstanceOwnerProfile;
            }
        }
        #endregion //IRequireSessionInfo


        #region Town Update Event Request Handling

        /// <summary>
        /// Shared sender for every edit. It wraps the action id, cast to int, and the parameter
        /// dictionary in a TownDataUpdateRequestMessage and sends it on UNET's reliable fragmented
        /// channel, so large payloads such as tile lists can be split. Nothing waits for a reply,
        /// and nothing in the local cache changes here. With no proxy the request is dropped with
        /// an error.
        /// </summary>
        private void SendTownUpdateRequest(InstanceActionIdentifier actionId, Dictionary<TownDataParameterIdentifier, object> parameters)
        {
            if (_serverProxy == null)
            {
                Debug.LogError("LevelInstanceService -- Failed to send Town Update Request, no access to Proxy Service");
                return;
            }

            _serverProxy.SendMessage(QosType.ReliableFragmented, AvatarMessageCode.UpdateTownDataRequest,
                new TownDataUpdateRequestMessage((int)actionId, parameters));
        }
        #endregion //Town Update Event Request Handling

        #region Tile Functions

        /// <summary>
        /// Returns null rather than throwing when there is no instance, no tile map or no tile at
        /// the coordinate. The lookup uses SerializableVector2i as the dictionary key, the same key
        /// type the TILE_UPDATE event writes with.
        /// </summary>
        public TileData GetTile(int x, int y)
        {
            SerializableVector2i coordinates = new SerializableVector2i(x, y);
            if (_currentInstance == null || _currentInstance.TileMap == null || !_currentInstance.TileMap.ContainsKey(coordinates))
            {
                return null;
            }
            return _currentInstance.TileMap[coordinates];
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the tile map. The tiles
        /// come in the dictionary's enumeration order.
        /// </summary>
        public List<TileData> GetAllTiles()
        {
            if (_currentInstance == null || _currentInstance.TileMap == null)
            {
                return new List<TileData>();
            }
            return new List<TileData>(_currentInstance.TileMap.Values);
        }

        /// <summary>
        /// Expects a non-null list. A list of more than 32 tiles is split in half, with the first
        /// half rounded down, and each half goes through this method again until every piece has at
        /// most 32 tiles. Each piece is then sent as its own TILE_UPDATE request. Example: 100
        /// tiles become 50 and 50, then four requests of 25; 33 tiles become 16 and 17. An empty
        /// list still sends one request holding an empty JSON array.
        /// </summary>
        public void UpdateTiles(List<TileData> updatedTiles)
        {
            //Chunk Update requests
            if (updatedTiles.Count > 32)
            {
                int halfIndex = updatedTiles.Count / 2;
                UpdateTiles(updatedTiles.Take(halfIndex).ToList());
                UpdateTiles(updatedTiles.Skip(halfIndex).ToList());
                return;
            }

            // Builds one Debug.Log entry per request that lists every tile being sent, using each
            // tile's ToString.
            StringBuilder logMessage = new StringBuilder();
            logMessage.Append("LevelInstanceService -- Sending Tile Update Request");
            foreach (TileData tile in updatedTiles)
            {
                logMessage.AppendFormat("\n{0}", tile.ToString());
            }
            Debug.Log(logMessage.ToString());

            SendTownUpdateRequest(InstanceActionIdentifier.TILE_UPDATE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.MULTI_TILE, JsonConvert.SerializeObject(updatedTiles) }
            });
        }
        #endregion //Tile Functions

        #region Building Functions
        /// <summary>
        /// Requests a new building with the given config id. The first tile gives the anchor
        /// coordinate, and every tile, the first included, goes into the occupied list; both are
        /// sent as JSON. With a null or empty tile list the anchor is SerializableVector2i.Zero and
        /// the occupied list is empty. Rotation and initial state are sent as their int values.
        /// </summary>
        public void AddBuilding(int buildingId, List<TileData> buildingsTiles, CardinalRotationIdentifier rotation, BuildingStateIdentifier initialState)
        {
            List<SerializableVector2i> occupiedCoordinates = new List<SerializableVector2i>();
            SerializableVector2i initialCoordinate = SerializableVector2i.Zero;
            if (buildingsTiles != null && buildingsTiles.Count > 0)
            {
                initialCoordinate = new SerializableVector2i(buildingsTiles[0].XCoordinate, buildingsTiles[0].YCoordinate);
                for (int index = 0; index < buildingsTiles.Count; ++index)
                {
                    occupiedCoordinates.Add(new SerializableVector2i(buildingsTiles[index].XCoordinate, buildingsTiles[index].YCoordinate));
                }
            }

            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, buildingId },
                { TownDataParameterIdentifier.OBJECT_ROTATION, (int)rotation },
                { TownDataParameterIdentifier.INITIAL_STATE, (int)initialState },
                { TownDataParameterIdentifier.SINGLE_TILE, JsonConvert.SerializeObject(initialCoordinate) },
                { TownDataParameterIdentifier.MULTI_TILE, JsonConvert.SerializeObject(occupiedCoordinates) }
            };

            SendTownUpdateRequest(InstanceActionIdentifier.BUILDING_ADD, parameters);
        }

        /// <summary>
        /// Sends the same payload as AddBuilding, but keyed by the placed building's unique id,
        /// without an initial state, and as BUILDING_MOVE. ProcessTownUpdateEvent handles the reply
        /// the same way as an add, replacing the stored building.
        /// </summary>
        public void UpdateBuilding(long uniqueId, List<TileData> buildingTiles, CardinalRotationIdentifier rotation)
        {
            List<SerializableVector2i> occupiedCoordinates = new List<SerializableVector2i>();
            SerializableVector2i initialCoordinate = SerializableVector2i.Zero;
            if (buildingTiles != null && buildingTiles.Count > 0)
            {
                initialCoordinate = new SerializableVector2i(buildingTiles[0].XCoordinate, buildingTiles[0].YCoordinate);
                for (int index = 0; index < buildingTiles.Count; ++index)
                {
                    occupiedCoordinates.Add(new SerializableVector2i(buildingTiles[index].XCoordinate, buildingTiles[index].YCoordinate));
                }
            }

            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
                { TownDataParameterIdentifier.OBJECT_ROTATION, (int)rotation },
                { TownDataParameterIdentifier.SINGLE_TILE, JsonConvert.SerializeObject(initialCoordinate) },
                { TownDataParameterIdentifier.MULTI_TILE, JsonConvert.SerializeObject(occupiedCoordinates) }
            };

            SendTownUpdateRequest(InstanceActionIdentifier.BUILDING_MOVE, parameters);
        }

        /// <summary>
        /// Reads from the home town when fromHomeInstance is true and from the current town
        /// otherwise, the same choice every query with that flag makes. A missing town or a missing
        /// or empty dictionary returns null silently. Only a non-empty dictionary without the id
        /// logs a message before returning null.
        /// </summary>
        public BuildingStateData GetBuilding(long uniqueId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Buildings == null || instance.Buildings.Count == 0)
            {
                return null;
            }

            if (!instance.Buildings.ContainsKey(uniqueId))
            {
                Debug.Log(string.Format("No building found with Unique ID {0}", uniqueId));
                return null;
            }

            return instance.Buildings[uniqueId];
        }

        public BuildingStateData GetFirstBuildingOfType(int buildingId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Buildings == null)
            {
                return null;
            }

            // FirstOrDefault on the dictionary yields a default pair when nothing matches, and
            // that pair's Value is null, so no match returns null. When several buildings share
            // the config id, the one returned follows the dictionary's enumeration order.
            return instance.Buildings.FirstOrDefault(t => t.Value.BuildingId == buildingId).Value;
        }

        /// <summary>
        /// Counts placed buildings with the given config id in the chosen town, and returns 0 when
        /// there is no town or no buildings.
        /// </summary>
        public int GetBuildingCount(int buildingId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Buildings == null || instance.Buildings.Count == 0)
            {
                return 0;
            }

            int count = 0;
            foreach (BuildingStateData state in instance.Buildings.Values)
            {
                if (state.BuildingId == buildingId)
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// Example: three buildings with the id at levels 1, 2 and 4, with minLevel 2, give a count
        /// of 2, because a level equal to minLevel counts.
        /// </summary>
        public int GetBuildingCountWithMinimumLevel(int buildingId, int minLevel, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Buildings == null || instance.Buildings.Count == 0)
            {
                return 0;
            }

            int count = 0;
            foreach (BuildingStateData state in instance.Buildings.Values)
            {
                if (state.BuildingId == buildingId && state.Level >= minLevel)
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts buildings with the id whose IsStateActive is true for the state.
        /// GetBuildingCountWithBuildingNotInState below is its complement, so for one id and state
        /// the two counts always add up to GetBuildingCount.
        /// </summary>
        public int GetBuildingCountWithBuildingInState(int buildingId, BuildingStateIdentifier stateId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Buildings == null || instance.Buildings.Count == 0)
            {
                return 0;
            }

            int count = 0;
            foreach (BuildingStateData state in instance.Buildings.Values)
            {
                if (state.BuildingId == buildingId && state.IsStateActive(stateId))
                {
                    ++count;
                }
            }

            return count;
        }

        public int GetBuildingCountWithBuildingNotInState(int buildingId, BuildingStateIdentifier stateId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Buildings == null || instance.Buildings.Count == 0)
            {
                return 0;
            }

            int count = 0;
            foreach (BuildingStateData state in instance.Buildings.Values)
            {
                if (state.BuildingId == buildingId && !state.IsStateActive(stateId))
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// Removal requests carry only the unique id. The building leaves the cache, and
        /// BuildingRemoved fires, only when the BUILDING_REMOVE event comes back.
        /// </summary>
        public void RemoveBuilding(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.BUILDING_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
            });
        }
        #endregion //Building Functions

        #region NPC Functions
        /// <summary>
        /// NPC and animal adds send the character config id and the position as JSON. The unique id
        /// used as the cache key comes from the object in the later ADD event.
        /// </summary>
        public void AddNPC(int characterId, SerializableVector3 position)
        {
            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, characterId },
                { TownDataParameterIdentifier.POSITION, JsonConvert.SerializeObject(position) }
            };
            SendTownUpdateRequest(InstanceActionIdentifier.NPC_ADD, parameters);
        }

        /// <summary>
        /// Uses the same lookup rules as GetBuilding: silent null for a missing town or an empty
        /// dictionary, and a logged message for an unknown id.
        /// </summary>
        public NPCStateData GetNPC(long uniqueId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.NPCs == null || instance.NPCs.Count == 0)
            {
                return null;
            }

            if (!instance.NPCs.ContainsKey(uniqueId))
            {
                Debug.Log(string.Format("No NPC found with Unique ID {0}", uniqueId));
                return null;
            }

            return instance.NPCs[uniqueId];
        }

        /// <summary>
        /// Unlike most queries, this one has no fromHomeInstance flag and always reads the current
        /// town. It returns a new list, which is empty when nothing matches.
        /// </summary>
        public List<NPCStateData> GetNPCsOfType(int characterId)
        {
            List<NPCStateData> result = new List<NPCStateData>();
            if (_currentInstance == null || _currentInstance.NPCs == null || _currentInstance.NPCs.Count == 0)
            {
                return result;
            }

            foreach (NPCStateData state in _currentInstance.NPCs.Values)
            {
                if (state.CharacterId == characterId)
                {
                    result.Add(state);
                }
            }

            return result;
        }

        public void RemoveNPC(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.NPC_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
            });
        }
        #endregion //NPC Functions

        #region Animal Functions
        public void AddAnimal(int characterId, SerializableVector3 position)
        {
            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, characterId },
                { TownDataParameterIdentifier.POSITION, JsonConvert.SerializeObject(position) }
            };
            SendTownUpdateRequest(InstanceActionIdentifier.ANIMAL_ADD, parameters);
        }

        /// <summary>
        /// Uses TryGetValue, so a missing animal returns null without the log message that GetNPC
        /// writes.
        /// </summary>
        public CharacterStateData GetAnimal(long uniqueId)
        {
            CharacterStateData state;
            if (_currentInstance == null || _currentInstance.Animals == null || !_currentInstance.Animals.TryGetValue(uniqueId, out state))
            {
                return null;
            }
            return state;
        }

        public void RemoveAnimal(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.ANIMAL_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
            });
        }
        #endregion //Animal Functions

        #region Item Functions
        /// <summary>
        /// Items always send an occupied list. When no occupied tiles are given, the anchor alone
        /// is sent as occupied, so a one-tile item can pass just its own tile. With no anchor tile
        /// either, both values are SerializableVector2i.Zero. The placer id is passed through
        /// unchanged.
        /// </summary>
        public void AddItem(int itemId, string placerId, TileData itemsTile, List<TileData> occupiedTiles, CardinalRotationIdentifier rotation)
        {
            SerializableVector2i initialCoordinate = itemsTile != null ? new SerializableVector2i(itemsTile.XCoordinate, itemsTile.YCoordinate) : SerializableVector2i.Zero;
            List<SerializableVector2i> occupiedCoordinates = new List<SerializableVector2i>();
            if (occupiedTiles == null || occupiedTiles.Count == 0)
            {
                occupiedCoordinates.Add(initialCoordinate);
            }
            else
            {
                foreach (TileData tile in occupiedTiles)
                {
                    occupiedCoordinates.Add(new SerializableVector2i(tile.XCoordinate, tile.YCoordinate));
                }
            }

            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, itemId },
                { TownDataParameterIdentifier.SINGLE_TILE, JsonConvert.SerializeObject(initialCoordinate) },
                { TownDataParameterIdentifier.MULTI_TILE, JsonConvert.SerializeObject(occupiedCoordinates) },
                { TownDataParameterIdentifier.OBJECT_ROTATION, (int)rotation },
                { TownDataParameterIdentifier.PLACER_ID, placerId }
            };

            SendTownUpdateRequest(InstanceActionIdentifier.ITEM_ADD, parameters);
        }

        /// <summary>
        /// Follows the same anchor and occupied rules as AddItem, but addresses the placed item by
        /// unique id and sends no placer id.
        /// </summary>
        public void UpdateItem(long uniqueId, TileData itemTile, List<TileData> occupiedTiles, CardinalRotationIdentifier rotation)
        {
            SerializableVector2i initialCoordinate = itemTile != null ? new SerializableVector2i(itemTile.XCoordinate, itemTile.YCoordinate) : SerializableVector2i.Zero;
            List<SerializableVector2i> occupiedCoordinates = new List<SerializableVector2i>();
            if (occupiedTiles == null || occupiedTiles.Count == 0)
            {
                occupiedCoordinates.Add(initialCoordinate);
            }
            else
            {
                foreach (TileData tile in occupiedTiles)
                {
                    occupiedCoordinates.Add(new SerializableVector2i(tile.XCoordinate, tile.YCoordinate));
                }
            }

            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
                { TownDataParameterIdentifier.SINGLE_TILE, JsonConvert.SerializeObject(initialCoordinate) },
                { TownDataParameterIdentifier.MULTI_TILE, JsonConvert.SerializeObject(occupiedCoordinates) },
                { TownDataParameterIdentifier.OBJECT_ROTATION, (int)rotation }
            };

            SendTownUpdateRequest(InstanceActionIdentifier.ITEM_UPDATE, parameters);
        }

        public ItemStateData GetItem(long uniqueId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Items == null || instance.Items.Count == 0)
            {
                return null;
            }

            if (!instance.Items.ContainsKey(uniqueId))
            {
                Debug.Log(string.Format("No Item found with Unique ID {0}", uniqueId));
                return null;
            }

            return instance.Items[uniqueId];
        }

        /// <summary>
        /// Counts the item id across both ordinary items and statues, since statue state also
        /// carries an ItemId. Either dictionary may be null and is then skipped. Example: two items
        /// and one statue with the id give 3.
        /// </summary>
        public int GetItemCount(int itemId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null)
            {
                return 0;
            }

            int count = 0;
            if (instance.Items != null)
            {
                foreach (ItemStateData state in instance.Items.Values)
                {
                    if (state.ItemId == itemId)
                    {
                        ++count;
                    }
                }
            }

            if (instance.Statues != null)
            {
                foreach (StatueStateData state in instance.Statues.Values)
                {
                    if (state.ItemId == itemId)
                    {
                        ++count;
                    }
                }
            }

            return count;
        }


        public void RemoveItem(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.ITEM_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
            });
        }
        #endregion //Item Functions

        #region Loot Functions

        /// <summary>
        /// Loot sends two positions as JSON, the spawn point and the loot point, plus the anchor
        /// tile, which falls back to SerializableVector2i.Zero when no tile is given.
        /// </summary>
        public void AddLoot(int lootId, int lootAmount, SerializableVector3 spawnPosition, SerializableVector3 lootPosition, TileData lootTile)
        {
            SerializableVector2i initialCoordinate = lootTile != null ? new SerializableVector2i(lootTile.XCoordinate, lootTile.YCoordinate) : SerializableVector2i.Zero;
            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, lootId },
                { TownDataParameterIdentifier.OBJECT_AMOUNT, lootAmount },
                { TownDataParameterIdentifier.POSITION, JsonConvert.SerializeObject(spawnPosition) },
                { TownDataParameterIdentifier.LOOT_POSITION, JsonConvert.SerializeObject(lootPosition) },
                { TownDataParameterIdentifier.SINGLE_TILE, JsonConvert.SerializeObject(initialCoordinate) }
            };

            SendTownUpdateRequest(InstanceActionIdentifier.LOOT_ADD, parameters);
        }

        public LootStateData GetLoot(long uniqueId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Loot == null || instance.Loot.Count == 0)
            {
                return null;
            }

            if (!instance.Loot.ContainsKey(uniqueId))
            {
                Debug.LogFormat("No Loot found with UID {0}", uniqueId);
                return null;
            }

            return instance.Loot[uniqueId];
        }

        public void RemoveLoot(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.LOOT_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
            });
        }
        #endregion //Loot Functions

        #region Gift Functions
        /// <summary>
        /// Gifts carry the sender's name and avatar id, a message and an amount along with the
        /// anchor tile. Rotation is always sent as 0.
        /// </summary>
        public void AddGift(int itemId, int itemAmount, string senderName, int senderAvatarId, string placerId, string message, TileData giftsTile)
        {
            SerializableVector2i initialCoordinate = giftsTile != null ? new SerializableVector2i(giftsTile.XCoordinate, giftsTile.YCoordinate) : SerializableVector2i.Zero;
            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, itemId },
                { TownDataParameterIdentifier.OBJECT_AMOUNT, itemAmount },
                { TownDataParameterIdentifier.PLACER_ID, placerId },
                { TownDataParameterIdentifier.SENDER_NAME, senderName },
                { TownDataParameterIdentifier.SENDER_AVATAR_ID, senderAvatarId },
                { TownDataParameterIdentifier.MESSAGE, message },
                { TownDataParameterIdentifier.SINGLE_TILE, JsonConvert.SerializeObject(initialCoordinate) },
                { TownDataParameterIdentifier.OBJECT_ROTATION, 0 } //for backwards compatibility
            };

            SendTownUpdateRequest(InstanceActionIdentifier.GIFT_ADD, parameters);
        }

        /// <summary>
        /// Sends only the open flag. The cached gift is replaced with the server's version when the
        /// GIFT_UPDATE event arrives.
        /// </summary>
        public void UpdateGift(long uniqueId, bool isOpen)
        {
            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
                { TownDataParameterIdentifier.GIFT_OPEN, isOpen }
            };

            SendTownUpdateRequest(InstanceActionIdentifier.GIFT_UPDATE, parameters);
        }

        public GiftStateData GetGift(long uniqueId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Gifts == null || instance.Gifts.Count == 0)
            {
                return null;
            }

            if (!instance.Gifts.ContainsKey(uniqueId))
            {
                Debug.Log(string.Format("No Gift found with Unique ID {0}", uniqueId));
                return null;
            }

            return instance.Gifts[uniqueId];
        }

        public void RemoveGift(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.GIFT_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
            });
        }
        #endregion //Gift Functions

        #region Statue Functions
        /// <summary>
        /// Statues are added without an object id, identified only by placer, anchor tile and
        /// rotation. UpdateStatue later sets hat and mask by unique id.
        /// </summary>
        public void AddStatue(string placerId, TileData statuesTile, CardinalRotationIdentifier rotation)
        {
            SerializableVector2i initialCoordinate = statuesTile != null ? new SerializableVector2i(statuesTile.XCoordinate, statuesTile.YCoordinate) : SerializableVector2i.Zero;
            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.PLACER_ID, placerId },
                { TownDataParameterIdentifier.SINGLE_TILE, JsonConvert.SerializeObject(initialCoordinate) },
                { TownDataParameterIdentifier.OBJECT_ROTATION, (int)rotation }
            };

            SendTownUpdateRequest(InstanceActionIdentifier.STATUE_ADD, parameters);
        }

        public void UpdateStatue(long uniqueId, int hatId, int maskId)
        {
            Dictionary<TownDataParameterIdentifier, object> parameters = new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
                { TownDataParameterIdentifier.HAT_ID, hatId },
                { TownDataParameterIdentifier.MASK_ID, maskId }
            };

            SendTownUpdateRequest(InstanceActionIdentifier.STATUE_UPDATE, parameters);
        }

        public StatueStateData GetStatue(long uniqueId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Statues == null || instance.Statues.Count == 0)
            {
                return null;
            }

            if (!instance.Statues.ContainsKey(uniqueId))
            {
                Debug.Log(string.Format("No Statue found with Unique ID {0}", uniqueId));
                return null;
            }

            return instance.Statues[uniqueId];
        }

        public void RemoveStatue(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.STATUE_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
            });
        }
        #endregion //Statue Functions

        #region Harvestable Functions

        /// <summary>
        /// Unlike the other lookups, a missing harvestable returns null without any log message.
        /// Harvestables only enter the cache through session town data or HARVESTABLE_UPDATE
        /// events.
        /// </summary>
        public HarvestableStateData GetHarvestable(long uniqueId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.Harvestables == null || instance.Harvestables.Count == 0
                || !instance.Harvestables.ContainsKey(uniqueId))
            {
                return null;
            }

            return instance.Harvestables[uniqueId];
        }

        public void RemoveHarvestable(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.HARVESTABLE_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
            });
        }
        #endregion //Harvestable Functions

        #region Sale Slot Functions
        public void AddSaleSlot(long buildingId, SaleSlotStateIdentifier slotState)
        {
        }

        /// <summary>
        /// Follows the same lookup rules as GetBuilding.
        /// </summary>
        public SaleSlotStateData GetSaleSlot(long uniqueId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.SaleSlots == null || instance.SaleSlots.Count == 0)
            {
                return null;
            }

            if (!instance.SaleSlots.ContainsKey(uniqueId))
            {
                Debug.Log(string.Format("No Sale Slot found with Unique ID {0}", uniqueId));
                return null;
            }

            return instance.SaleSlots[uniqueId];
        }

        /// <summary>
        /// With a town present, a null SaleSlots dictionary on it is replaced with an empty one
        /// before the copy is returned, so this query writes to the town. With no town, an empty
        /// list is returned and nothing is created.
        /// </summary>
        public List<SaleSlotStateData> GetAllSaleSlots(bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null)
            {
                return new List<SaleSlotStateData>();
            }

            if (instance.SaleSlots == null)
            {
                instance.SaleSlots = new Dictionary<long, SaleSlotStateData>();
            }

            return new List<SaleSlotStateData>(instance.SaleSlots.Values);
        }

        /// <summary>
        /// Sends the whole slot as JSON along with its unique id. The SALE_SLOT_UPDATE event later
        /// replaces the cached slot with the server's version.
        /// </summary>
        public void UpdateSaleSlot(SaleSlotStateData slotData)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.SALE_SLOT_UPDATE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, slotData.UniqueId },
                { TownDataParameterIdentifier.OBJECT, JsonConvert.SerializeObject(slotData) },
            });
        }

        public void RemoveSaleSlot(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.SALE_SLOT_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
            });
        }
        #endregion //SaleSlot Functions

        #region Area Functions
        /// <summary>
        /// The area becomes unlocked locally, and AreaUnlocked fires, only when the AREA_UNLOCK
        /// event returns. Until then IsAreaUnlocked keeps answering false for it.
        /// </summary>
        public void UnlockArea(int areaId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.AREA_UNLOCK, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, areaId },
            });
        }
        #endregion //Area Functions

        #region Event functions
        /// <summary>
        /// Serializes twice. The event is first turned into JSON on its own, and since
        /// SerializeObject takes an object, its runtime type's members are included. That string is
        /// stored next to its EventType, and the wrapper is serialized again. On receipt, EVENT_ADD
        /// uses the EventType to pick the concrete class for the inner string.
        /// </summary>
        public void AddEvent(BaseEventStateData eventData)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.EVENT_ADD, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT, JsonConvert.SerializeObject(new StoredEventStateData() { EventType = eventData.EventType, StoredData = JsonConvert.SerializeObject(eventData) }) },
            });
        }

        /// <summary>
        /// Events are grouped by type, then by Guid. Only entries that really are of type T are
        /// returned, so asking for the wrong T gives an empty list rather than an exception. It
        /// reads the current town only.
        /// </summary>
        public List<T> GetEventData<T>(AvatarEventType eventType) where T : BaseEventStateData
        {
            List<T> result = new List<T>();
            if (_currentInstance != null && _currentInstance.Events != null && _currentInstance.Events.ContainsKey(eventType))
            {
                foreach (BaseEventStateData eventData in _currentInstance.Events[eventType].Values)
                {
                    if (eventData is T)
                    {
                        result.Add(eventData as T);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Identifies the event by its type as an int and its Guid as text. The EVENT_REMOVE reply
        /// carries the Guid back as text in StoredData.
        /// </summary>
        public void RemoveEvent(AvatarEventType eventType, Guid uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.EVENT_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_TYPE, (int)eventType },
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId.ToString() }
            });
        }
        #endregion //Event functions

        #region Minion functions
        /// <summary>
        /// Minions follow the NPC pattern: config id plus position as JSON. The lookup and list
        /// copy below read the current town only.
        /// </summary>
        public void AddMinion(int minionId, SerializableVector3 position)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.MINION_ADD, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, minionId },
                { TownDataParameterIdentifier.POSITION, JsonConvert.SerializeObject(position) }
            });
        }

        public MinionStateData GetMinion(long uniqueId)
        {
            if (_currentInstance == null || _currentInstance.Minions == null || !_currentInstance.Minions.ContainsKey(uniqueId))
            {
                return null;
            }

            return _currentInstance.Minions[uniqueId];
        }

        public List<MinionStateData> GetAllMinions()
        {
            if (_currentInstance == null || _currentInstance.Minions == null || _currentInstance.Minions.Count == 0)
            {
                return new List<MinionStateData>();
            }

            return new List<MinionStateData>(_currentInstance.Minions.Values);
        }


        public void RemoveMinion(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.MINION_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId }
            });
        }
        #endregion //minion functions

        #region Reward Box functions
        /// <summary>
        /// The box is requested by player level and placer. The LEVELUP_REWARD_ADD event supplies
        /// the unique id that the lookup below uses.
        /// </summary>
        public void AddLevelRewardBox(int playerLevel, string placerId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.LEVELUP_REWARD_ADD, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.PLAYER_LEVEL, playerLevel },
                { TownDataParameterIdentifier.PLACER_ID, placerId }
            });
        }

        public RewardBoxStateData GetLevelRewardBox(long uniqueId, bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null || instance.LevelUpRewardBoxes == null || instance.LevelUpRewardBoxes.Count == 0)
            {
                return null;
            }

            if (!instance.LevelUpRewardBoxes.ContainsKey(uniqueId))
            {
                Debug.LogFormat("No LevelUpRewardBox found with Unique ID {0}", uniqueId);
                return null;
            }

            return instance.LevelUpRewardBoxes[uniqueId];
        }

        /// <summary>
        /// Counts boxes that are spawned and not yet claimed. Example: one spawned unclaimed box,
        /// one spawned claimed box and one box not yet spawned give 1.
        /// </summary>
        public int CountSpawnedRewardBoxes(bool fromHomeInstance = false)
        {
            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null)
            {
                return 0;
            }

            int count = 0;
            if (instance.LevelUpRewardBoxes != null)
            {
                foreach (RewardBoxStateData state in instance.LevelUpRewardBoxes.Values)
                {
                    if (state.Spawned && !state.Claimed)
                    {
                        ++count;
                    }
                }
            }

            return count;
        }

        public void RemoveLevelRewardBox(long uniqueId)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.LEVELUP_REWARD_REMOVE, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId }
            });
        }
        #endregion //Reward Box functions

        #region Minigame functions
        /// <summary>
        /// Unlike the other requests, these values go into the dictionary as they are rather than
        /// as JSON strings, including the DateTime list, the enum and the position. How they travel
        /// then depends on TownDataUpdateRequestMessage.
        /// </summary>
        public void AddFishingMinigame(int fishesInThePond, DateTime lastPassiveFishSpawn, List<DateTime> activeLures, long uniqueId, MinigameIdentifier minigameIdentifier, SerializableVector3 origin)
        {
            SendTownUpdateRequest(InstanceActionIdentifier.MINIGAME_ADD, new Dictionary<TownDataParameterIdentifier, object>
            {
                { TownDataParameterIdentifier.FISHES_IN_THE_POND, fishesInThePond },
                { TownDataParameterIdentifier.LAST_PASSIVE_FISH_SPAWN, lastPassiveFishSpawn },
                { TownDataParameterIdentifier.ACTIVE_LURES, activeLures },
                { TownDataParameterIdentifier.OBJECT_ID, uniqueId },
                { TownDataParameterIdentifier.MINIGAME_ID, minigameIdentifier },
                { TownDataParameterIdentifier.POSITION, origin }
            });
        }

        /// <summary>
        /// Reads the current town only and returns a new list, which is empty when there are no
        /// minigames.
        /// </summary>
        public List<FishingStateData> GetAllFishingMinigames()
        {
            if (_currentInstance == null || _currentInstance.FishingMinigames == null || _currentInstance.FishingMinigames.Count == 0)
            {
                return new List<FishingStateData>();
            }

            return new List<FishingStateData>(_currentInstance.FishingMinigames.Values);
        }

        #endregion //Minigame functions

        /// <summary>
        /// Negative ids always count as unlocked, and so does any id when the chosen town is null,
        /// with a warning. Otherwise an id seen for the first time is inserted as false, so the
        /// call writes to UnlockedAreas. AREA_UNLOCK events later set the entry to true.
        /// UnlockedAreas must be non-null. Example: asking for id 3 when it is not in the map adds
        /// 3 with false and returns false.
        /// </summary>
        public bool IsAreaUnlocked(int areaId, bool fromHomeInstance = false)
        {
            //Negative ids belong to the always unlocked Default Area
            if (areaId < 0)
            {
                return true;
            }

            LevelInstance instance = fromHomeInstance ? _homeInstance : _currentInstance;
            if (instance == null)
            {
                Debug.LogWarning("LevelInstanceService -- Current not in an instance, IsAreaUnlock will be always true");
                return true;
            }

            if (!instance.UnlockedAreas.ContainsKey(areaId))
            {
                instance.UnlockedAreas.Add(areaId, false);
            }

            return instance.UnlockedAreas[areaId];
        }

        #region IRequireServerAccess implementation
        /// <summary>
        /// A Town message is read as a TownDataUpdateEventMessage. Its action id is cast back to
        /// InstanceActionIdentifier, the enum that SendTownUpdateRequest cast to int, and the
        /// payload then goes to ProcessTownUpdateEvent.
        /// </summary>
        public void HandleMessage(AvatarMessageCode messageCode, NetworkMessage msg)
        {
            if (messageCode == AvatarMessageCode.Town)
            {
                TownDataUpdateEventMessage eventMsg = msg.ReadMessage<TownDataUpdateEventMessage>();
                if (eventMsg == null)
                {
                    Debug.LogErrorFormat("LevelInstanceService -- Received invalid Town Data Update Event: {0}", msg);
                }
                else
                {
                    ProcessTownUpdateEvent((InstanceActionIdentifier)eventMsg.ActionId, eventMsg.Payload);
                }
            }
            else
            {
                Debug.LogErrorFormat("LevelInstanceService -- Received HandleMessage call for Message Code {0} which has not been setup", messageCode);
            }
        }

        public void HandleMessage(AvatarMessageCode messageCode, string serializedData)
        {
        }
        #endregion //IRequireServerAccess

        /// <summary>
        /// Applies one server event to _currentInstance. ADD and UPDATE or MOVE cases share code
        /// because indexer assignment inserts a new key or replaces an existing one. REMOVE cases
        /// read the id as JSON and call Remove, which returns false for an unknown id without
        /// throwing. Objects that fail to deserialize are skipped by the null checks. Any
        /// exception, for example from a null _currentInstance or dictionary, is caught and
        /// dropped, and changes made before it stay in place. Action ids without a case change
        /// nothing.
        /// </summary>
        private void ProcessTownUpdateEvent(InstanceActionIdentifier actionId, string payload)
        {
            try
            {
                switch(actionId)
                {
                    case InstanceActionIdentifier.BUILDING_ADD:
                    case InstanceActionIdentifier.BUILDING_MOVE:
                        {
                            BuildingStateData building = DeserializeResponsePayload<BuildingStateData>(payload);
                            if (building != null)
                            {
                                _currentInstance.Buildings[building.UniqueId] = building;
                            }
                            break;
                        }
                    case InstanceActionIdentifier.BUILDING_REMOVE:
                        {
                            // BuildingRemoved fires even when the id was not in the cache, because
                            // the result of Remove is not checked.
                            long uniqueId = DeserializeResponsePayload<long>(payload);
                            _currentInstance.Buildings.Remove(uniqueId);
                            if (BuildingRemoved != null)
                            {
                                BuildingRemoved(uniqueId);
                            }
                            break;
                        }
                    case InstanceActionIdentifier.ITEM_ADD:
                    case InstanceActionIdentifier.ITEM_UPDATE:
                        {
                            ItemStateData item = DeserializeResponsePayload<ItemStateData>(payload);
                            if (item != null)
                            {
                                _currentInstance.Items[item.UniqueId] = item;
                            }
                            break;
                        }
                    case InstanceActionIdentifier.ITEM_REMOVE:
                        {
                            _currentInstance.Items.Remove(DeserializeResponsePayload<long>(payload));
                            break;
                        }
                    case InstanceActionIdentifier.GIFT_ADD:
                    case InstanceActionIdentifier.GIFT_UPDATE:
                        {
                            GiftStateData gift = DeserializeResponsePayload<GiftStateData>(payload);
                            if (gift != null)
                            {
                                _currentInstance.Gifts[gift.UniqueId] = gift;
                            }
                            break;
                        }
                    case InstanceActionIdentifier.GIFT_REMOVE:
                        {
                            _currentInstance.Gifts.Remove(DeserializeResponsePayload<long>(payload));
                            break;
                        }
                    case InstanceActionIdentifier.STATUE_ADD:
                    case InstanceActionIdentifier.STATUE_UPDATE:
                        {
                            StatueStateData statue = DeserializeResponsePayload<StatueStateData>(payload);
                            if (statue != null)
                            {
                                _currentInstance.Statues[statue.UniqueId] = statue;
                            }
                            break;
                        }
                    case InstanceActionIdentifier.STATUE_REMOVE:
                        {
                            _currentInstance.Statues.Remove(DeserializeResponsePayload<long>(payload));
                            break;
                        }
                    case InstanceActionIdentifier.SALE_SLOT_ADD:
                    case InstanceActionIdentifier.SALE_SLOT_UPDATE:
                        {
                            SaleSlotStateData saleSlot = DeserializeResponsePayload<SaleSlotStateData>(payload);
                            if (saleSlot != null)
                            {
                                _currentInstance.SaleSlots[saleSlot.UniqueId] = saleSlot;
                            }
                            break;
                        }
                    case InstanceActionIdentifier.SALE_SLOT_REMOVE:
                        {
                            _currentInstance.SaleSlots.Remove(DeserializeResponsePayload<long>(payload));
                            break;
                        }
                    case InstanceActionIdentifier.NPC_ADD:
                        {
                            NPCStateData npc = DeserializeResponsePayload<NPCStateData>(payload);
                            if (npc != null)
                            {
                                _currentInstance.NPCs[npc.UniqueId] = npc;
                            }
                            break;
                        }
                    case InstanceActionIdentifier.NPC_REMOVE:
                        {
                            _currentInstance.NPCs.Remove(DeserializeResponsePayload<long>(payload));
                            break;
                        }
                    case InstanceActionIdentifier.ANIMAL_ADD:
                        {
                            CharacterStateData animal = DeserializeResponsePayload<CharacterStateData>(payload);
                            if (animal != null)
                            {
                                _currentInstance.Animals[animal.UniqueId] = animal;
                            }
                            break;
                        }
                    case InstanceActionIdentifier.ANIMAL_REMOVE:
                        {
                            _currentInstance.Animals.Remove(DeserializeResponsePayload<long>(payload));
                            break;
                        }
                    case InstanceActionIdentifier.AREA_UNLOCK:
                        {
                            // Writing true through the indexer also covers areas that
                            // IsAreaUnlocked has not yet inserted. AreaUnlocked subscribers see
                            // the cache already updated.
                            int areaId = DeserializeResponsePayload<int>(payload);
                            _currentInstance.UnlockedAreas[areaId] = true;
                            if (AreaUnlocked != null)
                            {
                                AreaUnlocked(areaId);
                            }
                            break;
                        }
                    case InstanceActionIdentifier.HARVESTABLE_UPDATE:
                        {
                            HarvestableStateData harvestable = DeserializeResponsePayload<HarvestableStateData>(payload);
                            if (harvestable != null)
                            {
                                _currentInstance.Harvestables[harvestable.UniqueId] = harvestable;
                            }
                            // HarvestableUpdated is raised after the cache write. It is also
                            // raised when deserialization failed, and in that case handlers
                            // receive null.
                            if (HarvestableUpdated != null)
                            {
                                HarvestableUpdated(harvestable);
                            }
                            break;
                        }
                    case InstanceActionIdentifier.HARVESTABLE_REMOVE:
                        {
                            _currentInstance.Harvestables.Remove(DeserializeResponsePayload<long>(payload));
                            break;
                        }
                    case InstanceActionIdentifier.LOOT_ADD:
                        {
                            LootStateData loot = DeserializeResponsePayload<LootStateData>(payload);
                            if (loot != null)
                            {
                                _currentInstance.Loot[loot.UniqueId] = loot;
                            }
                            break;
                        }
                    case InstanceActionIdentifier.LOOT_REMOVE:
                        {
                            _currentInstance.Loot.Remove(DeserializeResponsePayload<long>(payload));
                            break;
                        }
                    // The tile map is created on demand, and each tile is stored under its own
                    // coordinate, replacing any older tile there. TilesUpdated receives the
                    // received list itself, only after the whole list has been applied.
                    case InstanceActionIdentifier.TILE_UPDATE:
                        {
                            List<TileData> updatedTiles = DeserializeResponsePayload<List<TileData>>(payload);
                            if (updatedTiles != null)
                            {
                                if (_currentInstance.TileMap == null)
                                {
                                    _currentInstance.TileMap = new Dictionary<SerializableVector2i, TileData>();
                                }

                                StringBuilder log = new System.Text.StringBuilder();
                                log.Append("Received Tile Update Event");
                                foreach (TileData data in updatedTiles)
                                {
                                    log.AppendFormat("\n{0}", data.ToString());

                                    _currentInstance.TileMap[new SerializableVector2i(data.XCoordinate, data.YCoordinate)] = data;
                                }
                                Debug.Log(log.ToString());

                                if (TilesUpdated != null)
                                {
                                    TilesUpdated(updatedTiles);
                                }
                            }
                            else
                            {
                                Debug.LogError("LevelInstanceService -- Received null Tile List in Tile Update Event");
                            }
                            break;
                        }
                    case InstanceActionIdentifier.EVENT_ADD:
                        {
                            StoredEventStateData eventData = DeserializeResponsePayload<StoredEventStateData>(payload);
                            if (eventData != null)
                            {
                                // The per-type dictionary is created the first time an event type
                                // appears. The inner JSON is decoded by the EventType's
                                // DeserializeEventData, and the result is stored under its
                                // UniqueId, replacing any entry with the same Guid.
                                if (!_currentInstance.Events.ContainsKey(eventData.EventType))
                                {
                                    _currentInstance.Events.Add(eventData.EventType, new Dictionary<Guid, BaseEventStateData>());
                                }
                                BaseEventStateData deserializedData = eventData.EventType.DeserializeEventData(eventData.StoredData);
                                _currentInstance.Events[eventData.EventType][deserializedData.UniqueId] = deserializedData;
                            }
                            break;
                        }
                    case InstanceActionIdentifier.EVENT_REMOVE:
                        {
                            StoredEventStateData eventData = DeserializeResponsePayload<StoredEventStateData>(payload);
                            // For removals, the wrapper's StoredData holds Guid text, not event
                            // JSON. An unknown event type is ignored. Text that is not a Guid
                            // makes the Guid constructor throw, and the outer catch absorbs it.
                            if (eventData != null && _currentInstance.Events.ContainsKey(eventData.EventType))
                            {
                                _currentInstance.Events[eventData.EventType].Remove(new Guid(eventData.StoredData));
                            }
                            break;
                        }
                    case InstanceActionIdentifier.MINION_ADD:
                        {
                            MinionStateData minion = DeserializeResponsePayload<MinionStateData>(payload);
                            if (minion != null)
                            {
                                _currentInstance.Minions[minion.UniqueId] = minion;
                            }
                            break;
                        }
                     case InstanceActionIdentifier.MINION_REMOVE:
                        {
                            _currentInstance.Minions.Remove(DeserializeResponsePayload<long>(payload));
                            break;
                        }
                    case InstanceActionIdentifier.LEVELUP_REWARD_ADD:
                        {
                            RewardBoxStateData reward = DeserializeResponsePayload<RewardBoxStateData>(payload);
                            if (reward != null)
                            {
                                _currentInstance.LevelUpRewardBoxes[reward.UniqueId] = reward;
                            }
                            break;
                        }
                     case InstanceActionIdentifier.LEVELUP_REWARD_REMOVE:
                        {
                            _currentInstance.LevelUpRewardBoxes.Remove(DeserializeResponsePayload<long>(payload));
                            break;
                        }
               }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Wraps JsonConvert so a malformed payload logs an error with the raw text and returns
        /// default(T). For the state classes that is null, which the callers' null checks skip. For
        /// the long and int ids it is 0, which the REMOVE and AREA_UNLOCK cases then use as the id.
        /// </summary>
        private T DeserializeResponsePayload<T>(string serializedControlData)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(serializedControlData);
            }
            catch
            {
                Debug.LogError(DebugUtils.GetColorCodedMessage(DebugIdentifier.LEVEL_INSTANCE, string.Format("Unable to deserialize Instance Control Data: {0}", serializedControlData)));
                return default(T);
            }
        }
    }
}

// All  new types in the game will be added here


using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Object = UnityEngine.Object;


namespace DraroZo.Avatar
{
	#region Enumerations

	/// <summary>
	/// Types of items that exist in the game
	/// </summary>
	public enum ItemIdentifier
	{
		NONE = 0,
		COINS = 1,
		GEMS = 2,

        // Raw Materials
		WOOD = 101,
		STONE = 102,
		METAL = 103,
		PLASTIC = 104,
        // End of Raw Materials
        
        // Crops
		BERRIES = 201,
		FRUITS = 202,
		CANDIES = 203,
		HERBS = 204,
		SKELETON_KEY = 205,
        // End of Crops
        
        // craftables
		WATER = 210,
		STATUE = 211,
		SAND_ROAD = 235,
		STONE_ROAD = 236,
		GRASS_TILE = 239,
		WATER_TILE = 240,
		BRIDGE = 241,
		AXE = 242,
		SHOVEL = 243,
		PLANKS = 244,
		NAILS = 245,
		ROAD_ERASER = 249,
		BOMB = 250,
		TILE_ERASER = 251,
		CAN = 257,
		EGG = 278,
        // Animals
		CHICKEN = 300,
		COW = 301,
		PIG = 302,
        // End of Animals
		FISH_LUBBER = 331,
		LURE = 356,
		FISH_WHIPPER = 357,
		FISH_SNAPPER = 358,
		// Tiles
		GRASS_YELLOW_TILE = 500,
		GRASS_PLAIN_TILE = 501,
		GRASS_RED_TILE = 502,
		STONE_SLAB_TILE = 505,
		STONES_SMALL_TILE = 506,
		WOOD_FANCY_TILE = 507,
		METAL_TILE = 508,		
		GRASS_BLUE_TILE = 509,
		CHESSBOARD_TILE = 510,
		WOOD_TILE = 511,
		STONE_FANCY_TILE = 512,
		STONE_CARVED_TILE = 514,
		STONE_FLOOR_PLAIN_TILE = 515,
		STONE_SAND_TILE = 521,
		WOOD_FANCY_LIGHT_TILE = 533,
		WOOD_LIGHT_TILE = 534,
		SNOW_TILE = 535,
		BC_BLUE_TILE = 537,
		BC_RIMGLOW_TILE = 538,
        // End of Tiles

        // Roads
		LIGHTROAD = 600,
		ICESTONES = 601,
		STONEBLOCKS = 602,
		DIRTROAD = 603,
		// End of Roads
        
		ROCK = 1000,
		TREE = 1001,

	    LEVELUP_REWARD_BOX = 1337
	}

	public enum ItemCategoryIdentifier
	{
		NONE = 0,
		DEFAULT = 1,
		HAT = 2,
		MASK = 3,
		STATUE = 4,

		TILE = 8,
		ROAD = 9,

		EXHAUSTABLE_MATERIAL = 10,
		RAW_GOOD = 11,
		ANIMAL = 14,

	    TILE_ERASER = 15,
	    ROAD_ERASER = 16
	}


    public enum FishType
	{
        COMMON = 1,
        UNCOMMON = 2,
        RARE = 3
    }

    public enum FishState
    {
        IDLE = 0,
        SWIMMING = 1,
        ATTACKING_HOOK = 2,
        HOOKED = 3
    }

    public enum FishingState
    {
        NOT_FISHING = 0,
        CASTING_LINE = 1,
        FISHING =  2,
        CATCHING = 3
    }

    /// <summary>
    /// 1. Connection - Subscribe, UnSubscribe.
    /// 2. Standard - Publish, Hear.
    /// 3. History.
    /// 4. HereNow - Presence.
    /// 5. GlobalHereNow - Presence.
    /// </summary>
    public struct PubnubResponseFormats
    {
        public enum Connection
        {
            STATUS_CODE = 0,
            MESSAGE = 1,
            CHANNEL_NAME = 2
        }

        public enum GlobalHereNow
        {
            STATUS_CODE = 0,
            MESSAGE = 1,
            PAYLOAD = 2
        }


        public enum HereNow
        {
            PAYLOAD = 0,
            CHANNEL_NAME = 1
        }


        public enum History
        {
            PAYLOAD = 0,
            START_TIMESTAMP = 1,
            END_TIMESTAMP = 2,
            CHANNEL_NAME = 3
        }


        public enum Publish
        {
            STATUS_CODE = 0,
            MESSAGE = 1,
            FULL_TIMESTAMP = 2,
            CHANNEL_NAME = 3
        }


        public enum Standard
        {
            PAYLOAD = 0,
            FULL_TIMESTAMP = 1,
            CHANNEL_NAME = 2
        }
    }

    /// <summary>
    /// All different types of instance notifications
    /// </summary>
    public enum InstanceActionIdentifier
	{
		NONE = 0,
		
		BUILDING_ADD = 1,
		BUILDING_REMOVE = 2,
		BUILDING_MOVE = 10,

		ITEM_ADD = 3,
		ITEM_UPDATE = 17,
		ITEM_REMOVE = 4,

		GIFT_ADD = 5,
		GIFT_UPDATE = 24,
		GIFT_REMOVE = 6,

		STATUE_ADD = 7,
		STATUE_UPDATE = 8,
		STATUE_REMOVE = 9,

		SALE_SLOT_ADD = 11,
		SALE_SLOT_UPDATE = 12,
		SALE_SLOT_REMOVE = 13,

		NPC_ADD = 14,
		NPC_UPDATE = 15,
		NPC_REMOVE = 16,

		AREA_UNLOCK = 18,

		HARVESTABLE_UPDATE = 19,
		HARVESTABLE_REMOVE = 20,

		LOOT_ADD = 21,
		LOOT_REMOVE = 22,

		TILE_UPDATE = 23,
        ANIMAL_ADD = 25,
        ANIMAL_REMOVE = 26,
        EVENT_ADD = 27,
        EVENT_REMOVE = 28,
        MINION_ADD = 29,
        MINION_REMOVE = 30,

        LEVELUP_REWARD_ADD = 31,
        LEVELUP_REWARD_UPDATE = 32,
        LEVELUP_REWARD_REMOVE = 33,
        MINIGAME_ADD = 34
    }

    public enum ChatContentIdentifier
    {
        NONE = -1,
        KEYBOARD = 0,
        GIFT = 1,
        EMOJI = 2,
        ADVERTS = 3
    }

    [Serializable]
    public enum ChatAdvertStatusIdentifier
    {
        NOT_SOLD = 1,
        SOLD = 2
    }

    public enum ChatPayloadType
    {
        MESSAGE = 0,
        UNOPENED_GIFT = 1,
        OPENED_GIFT = 2,
        CHAT_ADVERT = 3,
        GIFT = 4
    }

    /// <summary>
    /// Current state of the character
    /// </summary>
    public enum CharacterStateIdentifier
	{
		NONE = 0,
		TALK = 1,
		QUEST_ACTIVE = 2,
		QUEST_COMPLETE = 3,
		HAPPY = 4,
		SAD = 5,
		ANGRY = 6,
		SCARED = 7,
		QUEST_IMPORTANT = 8,
		NEW_QUEST = 9,
		IN_EDIT_MODE = 10,
        PLAYER_TALK = 11,
        IN_MAIN_CHAT = 12
    }

	public enum CharacterIdentifier
	{
		NONE = 0,
		ORACLE = 1,
		LEIFNARDO = 2,
		OLD_BAGU = 3,
		KIYU = 4,
		CHARGER = 5,
		CLUCKER_1 = 6,
		CLUCKER_2 = 7,
		CLUCKER_3 = 8,
		CLUCKER_4 = 9,
		CLUCKER_5 = 10,
        PLAYER = 11,
        SARAH = 12,
        BUILDER = 13,
        // enemies
        ENEMY_1 = 14,
        ENEMY_2 = 15,
        ENEMY_3 = 16,
        ENEMY_4 = 17,
        ENEMY_5 = 18,
        ENEMY_6 = 19,
        ENEMY_7 = 20,
        ENEMY_8 = 21,
        JUNIOR = 22,
        ROXANNE = 23,
        SMOKER = 24,
        GERDA = 25,
        // animals
        ANIMAL_CHICKEN = 100,
        ANIMAL_COW = 101,
        ANIMAL_PIG = 102
    }

	/// <summary>
	/// Different building types in Clucker Town
	/// </summary>
	public enum BuildingIdentifier
	{
		/// <summary>
		/// This value is used as a placeholder when creating a new building asset entry.
		/// It should never be used in production.
		/// </summary>
		PLACEHOLDER = -1,
		
		NONE = 0,
		HOME = 1,
		FARM_FIELD = 2,
		FORGE = 3,
		KEY_MAKER = 4,
		MARKETPLACE = 5,
		MINE = 6,
		STORAGE = 7,
		CUSTOMIZATION = 8,
		WOODSAW = 9,
		BUILDER_HOUSE = 10,
		GREENHOUSE = 11,
		BERRY_BUSH = 15,
		FOUNTAIN = 16,
		FLEA_MARKET = 22,
		LANDSCAPER = 25,
		BLACKSMITH = 26,
		FARM_HOUSE = 28,
		FACTORY = 24,
		CHICKEN_FARM = 30,
		FEEDMILL = 31,
		CAN_MINE = 29,
		CAN_INVENTORY = 35,
		BROKEN_CAN_MINE = 36,
		BROKEN_CAN_INVENTORY = 37,
		TOASTER = 38,
		DAIRY_FARM = 39,
		SNACK_STAND = 40,
		CANDY_MAKER = 41,
		BROKEN_PORTAL = 42,
        PORTAL = 43,
        BROKEN_QUEST_BOARD = 201,

        QUEST_GIVER_BUILDING = 200,
    }

    /// <summary>
    /// Available building types
    /// </summary>
    public enum BuildingTypeIdentifier
	{
		NONE = 0,
		PROVIDER = 1,
		SUPPLIER = 2,
		DISTRIBUTOR = 3,
		ANIMAL_FARM = 4,
		BROKEN = 5,

		// The common area's bonfire; the activity feed keys its state by this value as the building's unique id
		BONFIRE = 100
	}

	/// <summary>
	/// Available building specific stats
	/// </summary>
	public enum BuildingStatIdentifier
	{
		NONE = 0,
		CONSTRUCTION_TIME = 1,
        PRODUCTION_TYPE = 2,
		PRODUCTION_BUILDING_TYPE = 3,
		SALE_SLOT_AMOUNT = 4,
		ANIMAL_CAPACITY = 5,
		ANIMAL_ITEM_ID = 6,
		PRODUCTION_PER_ANIMAL = 7,
		REPAIR_ID = 8,
        ITEM_CAPACITY = 9,
		BOOST_GEM_PRICE = 10,
		BOOST_DURATION = 11,
        INITIAL_CAN_AMOUNT = 12,
        
        QUEST_SLOT_AMOUNT = 20,
        QUEST_DISCARD_COOLDOWN = 21
    }

	/// <summary>
	/// Different building states
	/// </summary>
	[Flags]
	public enum BuildingStateIdentifier
	{
		NONE = 0,
		IDLE = 1 << 0,
		UNDER_CONSTRUCTION = 1 << 1,		
		OPERATING = 1 << 2,
		COLLECTABLES_AVAILABLE = 1 << 3,
		PRODUCTION_COMPLETED = 1 << 4,
		UPGRADING = 1 << 5,
        UPGRADE_COMPLETE = 1 << 6,
		DESTROYED = 1 << 7,
        FROZEN = 1 << 8,
        CONSTRUCTION_COMPLETE = 1 << 9
	}

	/// <summary>
	/// Currency exchange types from Gold and Time to Gems
	/// </summary>
	public enum EconomyCategoryIdentifier
	{
		NONE = 0,
		GOLDCONVERT = 1,
		TIMECONVERT = 2
	}

	/// <summary>
	/// Exact economy rates for each conversion category
	/// </summary>
	public enum EconomyIdentifier
	{
		MINUTE_TO_GEMS = 1,
		HOUR_TO_GEMS = 2,
		DAY_TO_GEMS = 3,
		WEEK_TO_GEMS = 4
	}

	/// <summary>
	/// Types of missing materials;
	/// Each hardcoded value is related to the PPK Object called MisingMaterials
	/// </summary>
#if DUPLICATE_TYPE // the build takes src/constants/placeholders/MissingMaterialsIdentifier.cs, which has the members the callers use
	public enum MissingMaterialsIdentifier
	{
		MISSING_MATERIALS = 1,
		FLEA_MARKET = 2,
        COMMON_AREA_PRICE_POINT = 3
	}
#endif


	/// <summary>
	/// Different conversion types supported
	/// </summary>
	public enum ConversionCategoryIdentifier
	{
        MISSING_MATERIALS = 1,
        FLEA_MARKET = 2,
        COMMON_AREA_PRICE_POINT = 3
	}

	/// <summary>
	/// Available construction error types
	/// </summary>
	public enum ConstructResultIdentifier
	{
		OK = 0,
		INVALID_TILES = 1,
		PLAYER_LEVEL_LOW = 2,
		NOT_ENOUGH_RESOUCES = 3
	}

	/// <summary>
	/// All exhaustable game resources
	/// </summary>
	public enum PlayerResourceIdentifier
	{
		COINS = 1,
		WOOD = 2,
		STONE = 3,
		METAL = 4,
		PLASTIC = 5,
	}

	/// <summary>
	/// Cardinal rotation identifiers
	/// </summary>
	public enum CardinalRotationIdentifier
	{
		SOUTH = 0,
		WEST = 1,
		NORTH = 2,
		EAST = 3
	}


	/// <summary>
	/// Defines the boolean comparison type
	/// </summary>
	public enum IntegerComparisonIdentifier
	{
		EQUALS = 0,
		NOT_EQUALS = 1,
		BIGGER_THAN = 2,
		SMALLER_THAN = 3
	}

	/// <summary>
	/// The current state of the touch input drag and drop
	/// </summary>
	public enum DragAndDropInputStateIdentifier
	{
		NONE = 0,
		HOLDING = 1,
		INVALID_DRAG = 2,
		DRAGGING = 3
	}

	/// <summary>
	/// The current state of a ghost prefab in a drag and drop action
	/// </summary>
	public enum DragAndDropGhostStateIdentifier
	{
		NONE = 0,
		UNINITIALIZED_GHOST = 1,
		DRAGGING_GHOST = 2,
		REPOSITIONING_GHOST = 3,
		PLACED_GHOST = 4
	}



	/// <summary>
	/// Available animation synchronization parameter values
	/// </summary>
	public enum AnimationEventIdentifier
	{
		TOOL_HIT = 0,
		HARVEST_COMPLETE = 1,
		LEVEL_UP_PANEL_FADE_OUT = 2,
        MINION_DEAD = 3,
        MINION_ATTACKED = 4,
        BOMB_EXPLOSION_END = 5,
        COLLECT_STUFF =6
	}

	/// <summary>
	/// Types of interactions between player and avatars
	/// </summary>
	public enum InteractionMaskIdentifier
	{
		DEFAULT = 0,
		TILE_PAINTING = 1,
		OBJECT_PLACEMENT = 2,
		MINIGAME = 3,
        CHARACTER_FOCUS = 4,
        CAMERA_FOCUS = 5
	}

	/// <summary>
	/// Different milestone types in the game
	/// </summary>
	public enum MilestoneTypeIdentifier
	{
		NONE = 0,
		CONSTRUCT_BUILDING = 1,
		UPGRADE_BUILDING = 2,
		COMPLETE_QUEST = 3,
        COMPLETE_QUEST_TOTAL = 4,
        UNLOCK_AREA = 5,
        SALE_COMPLETE = 6,
        HAPPINESS_SOURCE_COLLECTED = 7,
        PLAYER_LEVEL_UP = 8
	}

	public enum ItemFlySourceIdentifier
    {
		NONE = 0,
		QUEST_REWARD = 1
    }

    public enum ItemFlyTargetIdentifier
    {
		NONE = 0,
		COIN_LABEL = 1,
		GEM_LABEL = 2,
		INVENTORY_BUTTON = 3
    }

	public enum ActivityFeedDataTypeIdentifier
    {
        NONE = 0,
        BUILDING_STATE = 1,
        QUEST_STATUS = 100,
        COMMON_AREA_QUEST_STATUS = 101,
        COMMON_AREA_BONFIRE_STATE = 200,
        COMMON_AREA_STALL_STATE = 201
    }

    public enum ActivityFeedDataCategoryIdentifier
    {
        NONE = 0,
        BUILDING = 1,
        QUEST = 2,
        COMMON_AREA = 3
    }

    public enum ActivityFeedSpecialItemIdentifier {
        NONE = 0,
        BONFIRE = 100,
        DAILY_OFFER = 101
    }


    public enum ClosedPanelControlIdentifier
    {
        INFO = 0,
        CHAT = 1,
        ITEM_COLLECT = 10,
        BUILDING_INFO_TAB = 20,
        BUILDING_PRODUCTION_TAB = 21,
        BUILDING_UPGRADE_TAB = 22,
        BUILDING_CUSTOMIZE = 23
    }

    public enum ClickBlockerIdentifier
    {
        NONE = 0,
        PANEL_CONTROLS = 1,
        FULL_SCREEN = 2,
        UNDER_FLOATING_UI = 3
    }

    [Serializable]
    public struct ClickGuideRequirementTuple
    {
        [Header("Required Object")]
        [Tooltip("ID of the object that MUST be in the scene and active for the requirement to be valid.")]
        public OnboardingClickableObjectIdentifier ObjectId;

        [Header("Bottom Panels")]
        [Tooltip("ID of the panel that should be open. Set to NONE to ignore whatever panel is open.")]
        public PanelViewIdentifier RequiredBottomPanel;
        [Tooltip("ID of the building currently controlled by the panel. Also, the ID of the dragged building ghost in Build Options.")]
        public BuildingIdentifier RequiredBottomPanelBuilding;
        public DragAndDropGhostStateIdentifier CurrentPanelGhostState;
        public int OpenTab;

        [Header("Floating UI")]
        [Tooltip("ID of the building currently controlled by the floating UI.")]
        public BuildingIdentifier RequiredFloatingUIBuilding;
        [Tooltip("ID of the popup currently open. Set to NONE to ignore whatever popup is open.")]
        public DraroZo.Avatar.UI.BuildingPopupIdentifier RequiredFloatingUIPopup;

        [Header("Misc")]
        public InputControllerStateIdentifier RequiredInputState;
        public OnboardingClickGuideSpecialRequirementIdentifier[] SpecialRequirements;
    }

    public enum HarvestableAnalyticsIdentifier
    {
        FRUIT_TREE = 0,
        TUNDRA_HARVESTABLE = 1,
        BROKEN_CITY_HARVESTABLE = 2
    }

    /// <summary>
    /// Available attributes for all of the HarvestableTileAssets
    /// </summary>
    public enum HarvestableStatIdentifier
    {
        NONE = 0,
        TOOL_ID = 1,
        TOOL_AMOUNT = 2,
        HARVESTED_ITEM_ID = 3,
        HARVESTED_ITEM_AMOUNT = 4,
        COLLECTED_ITEM_ID = 5,
        COLLECTED_ITEM_AMOUNT = 6,
        REGROW_TIME_COLLECTABLES = 7,
        REGROW_TIME_HARVESTABLE = 8,
        LAST_ITEM_COLLECTED_EXPERIENCE = 9,
        CLICK_TAP_EFFECT_AMOUNT = 10,
        COMPLETION_REWARD_AMOUNT = 11,
        ITEM_REWARD_TABLE_IDENTIFIER = 12
    }

    /// <summary>
    /// Available states of harvestable objects
    /// </summary>
    public enum HarvestableStateIdentifier
    {
        HARVESTABLE = 0,
        HARVESTED = 1,
        COLLECTED = 2,
        REPLENISHING = 3
    }

    /// <summary>
    /// Available Categories for the Experience tables.
    /// </summary>
    public struct ExperienceSourceTuple
    {
        public int SourceId;
        public String SourceName;
        public int ExperienceAmount;
    }

    /// <summary>
    /// Available identifiers for the Progression Feature Unlock Panel
    /// </summary>
    public enum FeatureUnlockIdentifier
    {
        NONE = 0,
        PLAYER_PROFILE = 1,
        INVENTORY = 2,
        STORE = 3,
        JOURNAL = 4,
        GAME_VIEW_CHAT = 5,
        MAIN_CHAT = 6,
        HARVESTABLE_TREE = 7,
        HARVESTABLE_STONE = 8,
        FRUIT_TREE = 9,
        BONFIRE = 10,
        PAWFRUIT_TREE = 11,
        ZUCANA_TREE = 12,
        POLUFRUIT_TREE = 13,
        BROKEN_PORTAL = 14,
        BROKEN_QUEST_BOARD = 15
    }

    public struct FeatureUnlockInfoTuple
    {
        public int FeatureId;
        public String FeatureName;
        public String FeatureDescription;
        public String IconPath;
    }

    [Serializable]
    public struct BattleEnemyTuple
    {
        public int Type;
        public int SpawnPoint;
        public ItemTuple RewardItem;
    }

    public struct BattleStatsTuple
    {
        public bool Victory;
        public float TotalTime;
        public int KillCount;
        public List<ItemTuple> Loot;
    }

	#endregion

	#region Method Delegates
	public delegate void AreaEventHandler(AreaHandler area);
	public delegate void BuildingEventHandler(BaseBuilding building);
	public delegate void HealthEventHandler(int currentHealth, NetworkIdentity sender);
    public delegate void BuildingUpdateHandler(float currentProgress, TimeSpan timeElapsed, TimeSpan timeRemaining);
    public delegate void BuildingStateChangedEventHandler(long uniqueId, BuildingStateIdentifier newState, float stateDuration, TimeSpan timeElapsed);
    public delegate void ChannelStatusHandler(string channelName, bool isInitialized, bool hasChannelConnection, bool hasPresence);
	public delegate void KeyboardStatusChangeHandler();

	#endregion

	public enum AudioHandlerActionIdentifier
    {
        PLAY_EVENT = 0,
        STOP_EVENT = 1,
        STOP_ALL_EVENTS = 2
    }


    [Serializable]
    public enum PlayerMovementStateIdentifier
    {
        NONE = 0,
        WALKING = 1,
        RUNNING = 2,
        DRIVING = 3
    }

    public enum InputControllerStateIdentifier
    {
        NONE = 0,
        WORLD_INPUT = 1,
        UI_INPUT = 2,
        ZOOM_INPUT = 3,
        INTERACTABLE_INPUT = 4,
        DRAG_AND_DROP_INPUT = 5
    }

    [Serializable]
    public enum ProductActionIdentifier
    {
        NONE = 0,
        PURCHASE = 1,
        SELL = 2
    }

    [Serializable]
    public struct ButtonInfo
    {
        public Sprite ButtonIcon;
        public Sprite ButtonNameSprite;
    }

    [Serializable]
    public struct ButtonTuple
    {
        public String Label;
        public int Action;
        public int Target;
    }

    public struct MarketSaleTuple
    {
        public int SaleId;
        public bool Available;
        public int SaleAmount;
        public ItemTuple SoldItem;
        public ItemTuple Price;
        public float PriceIncreaseFactor;
        public ItemTuple RestockPrice;
        public float RestockPriceIncreaseFactor;
    }

    public struct DataVersionTuple
    {
        public string Version;
    }

    public struct AnimationSyncData
    {
        public bool IsValid;
        public string ParameterName;
        public bool Value;
    }

    #region Constants
    /// <summary>
    /// Names of the animator parameters used across the game
    /// </summary>
    public struct AvatarAnimatorParams
    {
        public const string INTERACT = "Interact";
        public const string BUILDING_PLACED = "Build";
        public const string BUILDING_UNDER_CONSTRUCTION = "UnderConstruction";
        public const string BUILDING_CONSTRUCTION_COMPLETE = "ConstructionComplete";
        public const string BUILDING_CONSTRUCTION_COMPLETE_TRIGGER = "ConstructionCompleteTrigger";
        public const string BUILDING_UPGRADING = "Upgrading";
        public const string BUILDING_UPGRADE_COMPLETE = "UpgradeComplete";
        public const string BUILDING_UPGRADE_COMPLETE_TRIGGER = "UpgradeCompleteTrigger";
        public const string BUILDING_IDLE = "Idle";
        public const string BUILDING_OPERATING = "Operating";
        public const string BUILDING_PRODUCTION_COMPLETE = "ProductionComplete";
        public const string BUILDING_DESTROY = "Destroy";
        public const string CHAT_BOTTOM_CONTENT_OPEN = "IsOpen";
        public const string REWARD_BOX_OPEN = "OpenRewardBox";
        public const string SINGLE_REWARD_OPEN = "ShowReward";
        public const string UI_INVALID_SHAKE = "Shake";
        public const string PANEL_COLLECT = "Collect";
        public const string CUTTING_TREE = "IsCutting";
        public const string BEGIN_EFFECT = "BeginEffect";
        public const string PRODUCTION_DETAILS_OPEN = "Open";
        public const string BOTTOM_BAR_BUTTON_HIGHLIGHT = "Highlight";
        public const string PLAYER_ATTACK = "Attack";
        public const string PLAYER_HURT = "Damage";
        public const string PLAYER_STUN = "Stunned";
        public const string PLAYER_STUN_ENTER = "EnterStunState";
        public const string ENEMY_ATTACK = "Attack";
        public const string ENEMY_HURT = "Damage";
        public const string ENEMY_DIE = "Death";
        public const string HARVESTABLE_HIGHLIGHT = "Highlight";
        public const string HARVEST = "Harvest";
        public const string TOOL_HIT = "ToolHit";
        public const string INSTANT_TOOL_HIT = "InstantToolHit";
        public const string HARVESTED = "Harvested";
        public const string COLLECTABLE_COUNT = "CollectableCount";
        public const string GROW = "Grow";
        public const string ITEM_COLLECTED = "ItemCollected";
        public const string FOLDABLE_OPEN = "IsOpen";
        public const string LEVEL_UP = "LevelUp";
        public const string LEVEL_UP_CONTAINER_VISIBLE = "Visible";
        public const string LEVEL_UP_CONTAINER_RESTART = "Restart";
        public const string ONBOARDING_FINGER_STATE = "FingerState";
        public const string MINION_ATTACK = "Attack";
        public const string MINION_TAKE_DAMAGE = "TakeDamage";
        public const string MINION_CURRENT_HEALTH = "CurrentHealth";
        public const string MINION_DIE = "Die";
        public const string MINION_DEAD = "Dead";
        public const string FREEZE_ACTIVE = "FreezeActive";
        public const string BOMB_PROGRESS = "Progress";
        public const string BOMB_EXPLODE = "Explode";
        public const string CHARACTER_WALK = "walk";
        public const string BUILDER_BUILDING = "Building";
        public const string TOAST_VISIBLE = "Visible";
        public const string NPC_EMOTION_CHANGED = "EmotionChanged";
        public const string NPC_EMOTION_CURRENT = "CurrentEmotion";
        public const string ANIMAL_IDLE = "IsIdle";
        public const string ANIMAL_READY = "IsReady";
        public const string ANIMAL_READY_TRIGGER = "Ready";
        public const string ANIMAL_EAT = "Eat";
        public const string ANIMAL_EATING = "IsEating";
        public const string WARNING_FLASH_ACTIVE = "Active";
        public const string CHARACTER_SELECTION_ARROW_LEFT = "SwitchToLeft";
        public const string CHARACTER_SELECTION_ARROW_RIGHT = "SwitchToRight";
        public const string CAN_BOOST_ACTIVE = "BoostActive";
        public const string CHARACTER_EMOTION_UPDATED = "EmotionUpdated";
        public const string CHARACTER_EMOTION_ID = "EmotionId";
        public const string OPEN_TRIGGER = "Open";
        public const string SALE_ACTIVE = "SaleActive";
        public const string CAN_BUILDING_CAPACITY = "Capacity";
        public const string BUILD_OPTIONS_BUTTON_FLASH = "NewBuildingAvailable";
        public const string CHAT_BUBBLE_VISIBLE = "Visible";
        public const string PLAYER_IS_FISHING = "IsFishing";
        public const string PLAYER_IS_FIGHTING_FISH = "IsFightingFish";
        public const string PLAYER_FISHING_EARLY_CATCH = "FishingEarlyCatch";
        public const string FISH_FAST_SWIM = "FastSwim";
        public const string PORTAL_EFFECT = "PortalEffect";
        public const string IS_LOCAL_PLAYER = "IsOwnPlayer";
        public const string SHOW_PLAYER_INDICATOR = "ShowArrowIndicator";
    }

    /// <summary>
    /// Resource paths of the networked prefabs
    /// </summary>
    public struct AvatarPrefabPaths
    {
        public const string GIFT_BOX_PREFAB_PATH = "NetworkedPrefabs/Decorations/MVP_Decoration_GiftBox";
        public const string CLUCKER_EGG_PREFAB_PATH = "NetworkedPrefabs/Decorations/MVP_Decoration_CluckerEgg";
        public const string EVENT_MANAGER_PREFAB = "NetworkedPrefabs/EventManager";
        public const string QUEST_MANAGER_PREFAB = "NetworkedPrefabs/QuestManager";
        public const string NPC_MANAGER_PREFAB = "NetworkedPrefabs/NPCManager";
        public const string NPC_CHAT_CONTROLLER_PREFAB = "NetworkedPrefabs/NPCChatController";
        public const string MINIGAME_MANAGER_PREFAB = "NetworkedPrefabs/MinigameManager";
    }

    /// <summary>
    /// Names of the game scenes
    /// </summary>
    public struct AvatarScenes
    {
        public const string LOADING_SCENE = "LoadingScene";
        public const string MAIN_SCENE = "PlayerTownServer";
        public const string NPC_TOWN_SCENE = "Level_FrankArea";
        public const string CHAT_SCENE = "ChatScene";
        public const string COMMON_AREA_SCENE = "CommonTownServer";
        public const string EMPTY = "EmptyScene";
    }

    /// <summary>
    /// Names of the shader properties and keywords
    /// </summary>
    public struct AvatarShaderParams
    {
        public const string PLAYER_WORLD_POSITION = "_PlayerWorldPosition";
        public const string PLAYER_VIEW_DIRECTION = "_PlayerViewDirection";
        public const string TOWN_WATER_HEIGHT = "_TownWaterHeight";
        public const string SEA_WATER_HEIGHT = "_SeaWaterHeight";
        public const string TILE_MAP_TEXTURE = "_TileMapTexture";
        public const string TILE_MAP_ORIGIN = "_TileMapOrigin";
        public const string TILE_MAP_SIZE = "_TileMapSize";
        public const string TILE_SIZE = "_TileSize";
        public const string SCROLL_TIME = "_ScrollTime";
        public const string TILE_POLLUTED_KEYWORD = "TILE_POLLUTED";
        public const string TILE_SNOW_KEYWORD = "TILE_SNOW";
    }

    /// <summary>
    /// Game object tags
    /// </summary>
    public struct AvatarTags
    {
        public const string VIEWPORT = "Viewport";
        public const string CLOSE_KEYBOARD_ELEMENT = "CloseKeyboardElement";
        public const string RENDER_CAMERA = "RenderCamera";
        public const string MAIN_CANVAS = "MainCanvas";
        public const string CLICK_BLOCKER = "IgnoreClicks";
        public const string PLAYER = "Player";
    }
    #endregion

	#region Interfaces
	/// <summary>
	/// Marks a game object as a state-carrier that should indicate when the state-sync is being done.
	/// </summary>
	public interface IRequireStateSyncUI
	{
		bool StateSyncPending { get; }
	}

	/// <summary>
	/// Marks a game object that handles in a special way clicks or touches perceived by
	/// the final user. It also triggers network operations in the background.
	/// </summary>
	public interface IInteractable
	{
		/// <summary>
		/// Is current interaction allowed with chained actions initiated by some other item?
		/// If so, calls to EndInteraction would be invoked on previous interactable object.
		/// </summary>
		bool AllowChainedInteractions { get; }

		/// <summary>
		/// Should we invoke EndInteraction() call on a chained object when chained call to Interact() has evolved?
		/// </summary>
		bool EndPreviousInteractionOnChainedInteractions { get; }

		/// <summary>
		/// Does current interaction require movement around? Use this
		/// flag to cancel previous interactions that can not be ended with 
		/// different set of coordinates, if this object allows chained calls.
		/// The player can move freely in this case, since the interaction
		/// with the same object can not be started.
		/// </summary>
		bool RequireMovement { get; }

		/// <summary>
		/// Lower value means less important. Used in raycasting results sorting and evaluation.
		/// </summary>
		int Priority { get; }

		/// <summary>
		/// Called by object implementing this interface when the interaction has ended.
		/// After calling back this interface the object can safely clean-up itself.
		/// </summary>
		void Interact(PermissionsType permissions);
		void EndInteraction();

		/// <summary>
		/// Where a character stands to interact with this object, and where the camera pans to when it is interacted with.
		/// </summary>
		Vector3 GetInteractionPoint();
		Vector3 GetPanningPoint();
	}
	/// <summary>
	/// Marks network-specific interactable that deals with case of identifying remote client.
	/// </summary>
	public interface INetworkInteractable: IInteractable
	{
		void Interact(PermissionsType permissions, UnityEngine.Networking.NetworkIdentity sender);
		void EndInteraction(UnityEngine.Networking.NetworkIdentity sender);
    }

	/// <summary>
	/// Marks a game object that can be dragged and dropped accross the game world
	/// </summary>
	public interface IDragAndDroppable
	{
		bool BlockDragAndDrop { get; }
		Animator DragAndDropAnimator { get; }
		float DragInputHoldTime { get; }
		bool AllowWorldViewScrolling { get; }
		Vector2 DragInputDirectionality { get; }

		event GhostIndicatorDragEvent DragAndDropBegun;
		event GhostIndicatorDragEvent DragAndDropUpdated;
		event GhostIndicatorDragEvent DragAndDropEnded;

		void BeginDragAndDrop(DragAndDropInput input);
		void UpdateDragAndDrop(DragAndDropInput input);
		void EndDragAndDrop(DragAndDropInput input);
    }

	/// <summary>
	/// Marks game object that receives attack and can take damage
	/// </summary>
	public interface IAttackable: INetworkInteractable, IRequireServerOperation
	{
		void ReceiveDamage(int amount, NetworkIdentity sender);
		UnityEngine.Transform AttackTarget { get; }
	}

    /// <summary>
    /// Interface for automatic client-server exchange of the authorization object identity
    /// which is required for all of the game events (e.g. progression tracking)
    /// </summary>
    public interface IRequireServerOperation
    {
        UnityEngine.Networking.NetworkIdentity NetworkIdentity { get; }
    }

    /// <summary>
    /// Marks a game object that has a menu (panel) which will be open when user picks free builder.
    /// </summary>
    public interface IFreeBuilder
    {
        System.TimeSpan GetTimeUntilFree();
        void FreeUp();
    }

    public interface IBuildingPanel
    {
        BuildingIdentifier TargetBuildingId { get; }
    }

    public interface IInfoPanel
    {
        void ShowInfo(int infoId);
    }

    public interface ITabPanel
    {
        TabContainer TabContainer { get; }
    }

    public interface IProgressionControlled
    {
        // the ID of the feature required to register this object
        FeatureUnlockIdentifier RequiredProgressionId { get; }

        // call to "observe" progression updates
        void Register();

        // call to completely ignore progression updates
        void Unregister();

        void OnFeatureUnlocked(FeatureUnlockIdentifier unlockedFeature);
    }

    public interface IRequireMissingMaterialHandling
    {
        void HandleShowMissingMaterialsPopup(MissingMaterialsIdentifier identifier,  
            int[] missingMaterialsParameters, int[] missingItemAmounts, string[] missingItemIconPaths);
    }

    /// <summary>
    /// Exposes the common component members of a game object through an interface
    /// </summary>
    public interface IGameObject
    {
        bool enabled { get; set; }
        bool isActiveAndEnabled { get; }
        UnityEngine.GameObject gameObject { get; }
        string tag { get; set; }
        UnityEngine.Transform transform { get; }
        UnityEngine.HideFlags hideFlags { get; set; }
        string name { get; set; }

        bool CompareTag(string tag);
        T GetComponent<T>();
        T GetComponentInChildren<T>();
        T GetComponentInParent<T>();
        T[] GetComponents<T>();
        T[] GetComponentsInChildren<T>();
        T[] GetComponentsInChildren<T>(bool includeInactive);
        T[] GetComponentsInParent<T>();
        T[] GetComponentsInParent<T>(bool includeInactive);
    }

    public interface IPlayer : INetworkInteractable, IRequireServerOperation, IGameObject
    {
        HealthController HealthController { get; }
        UnityEngine.AI.NavMeshAgent Agent { get; }
        UnityEngine.Animator Animator { get; }
        AnimationEventHandler AnimationEventHandler { get; }
        BaseHarvestable TargetHarvestable { get; }
        bool IsLocalPlayer { get; }
        bool IsMovementBlocked { get; }

        void SetInteractionTarget(IInteractable target, PermissionsType permissions);
        void SetInteractionTarget(IInteractable target, PermissionsType permissions, InputInformationData data);
        void MoveTo(Vector3 destination, float minDistance = 0);
        void TeleportTo(Vector3 position);
        void HandleLookTowards(Vector3 point, bool snap = false);
        void StopInteraction(IInteractable target);
        void Attack(IAttackable target);
        void ReceiveHit();
        void StopMovement();
        void StartTimedAnimation(AnimationDataTuple animationData, bool serverCall);
        void BeginHarvesting(BaseHarvestable targetHarvestable);
        void EndHarvesting();
        void ReceiveDamage();
        void ShowItemPurchasedIndicator(string purchasedItemIconPath);
        void TriggerAnimation(string parameterName, bool synchronize = true);
        void SetMovementBlocked(bool isBlocked);
        void UsePortal();
    }

    #endregion
}

namespace DraroZo.Avatar
{
    public enum OnboardingQuestIdentifier : int
    {
        NON_TRACKABLE = -1, // a step that is never tracked: always counts as complete
        NONE = 0,
        MOVEMENT_TUTORIAL,
        SAVE_KIYU,
        INTRODUCE_INVENTORY,
        INTRODUCE_BUILDER,
        PAINT_TILES_HOME,
        BUILD_HOME = 7, // there used to be a split quest step 6 that got removed from the game
        INTRODUCE_SAWMILL,
        BUILD_SAWMILL = 11, // there used to be a split quest step 9 and 10 that got removed from the game
        COLLECT_WOOD,
        INTRODUCE_STONEMINE = 14, // there used to be a split quest step 13 that got removed from the game
        BUILD_STONEMINE = 16,
        COLLECT_STONE,
        INTRODUCE_JOURNAL,
        INTRODUCE_JUNIOR,
        INTRODUCE_FARM_BUILDINGS,
        BUILD_FARM_HOUSE = 23, // there used to be a split quest step 21 and 22 that got removed from the game
        BUILD_FARM_FIELD = 26, // there used to be a split quest step 24 and 25 that got removed from the game
        PRODUCE_HERBS,
        NOTIFICATIONS,
        BUILD_BLACKSMITH = 34, // there used to be a split quest step 29 and 31,32,33 that got removed from the game
        PRODUCE_EGGS = 36, // there used to be a split quest step 35 that got removed from the game
        USE_SHOVEL,
        BUILD_LANDSCAPER = 40, // there used to be a split quest step 38 and 39 that got removed from the game
        INTRODUCE_FARM_UPGRADE = 42,// there used to be a split quest step 41 that got removed from the game
        UPGRADE_FARM = 45, // there used to be a split quest step 43 and 44 that got removed from the game
        PRODUCE_PUMPKINS = 46,
        INTRODUCE_EXPANSION_AREA = 47,
        REQUEST_NOTIFICATIONS = 48,
        INTRODUCE_BUILDER_HUT = 49,
        BUILD_BUILDER_HUT = 51, // there used to be a split quest step 50 that got removed from the game
        INTRODUCE_PORTAL = 52,
        INTRODUCE_HOME_BUTTON = 53,
        INTRODUCE_DECORATION = 54,
    }
}

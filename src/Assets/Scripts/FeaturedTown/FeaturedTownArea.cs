namespace DraroZo.Avatar.FeaturedTown
{
    /// <summary>
    /// Featured town implementatin of Area Handler.
    /// </summary>
    public class FeaturedTownArea : AreaHandler
    {
        /// <summary>
        /// FeaturedTownArea Constructor.
        /// </summary>
        public FeaturedTownArea()
        { }

        /// <summary>
        /// Awake stub. Overriden to prevent base.Awake from being called.
        /// </summary>
        protected override void Awake()
        {
            // Prevent base.Awake from being called since we dont handle FTUE currently.
        }

        /// <summary>
        /// Start stub. Overriden to prevent base.Start from being called.
        /// </summary>
        protected override void Start()
        {
            //Prevent base.Start from being called since we already call it in GameManager when loading the FTUE scene.
        }

        public void SetLockedStatus(bool unlocked)
        {
            _areaUnlocked = unlocked;
            HandleToggleableObjects();
        }
    }
}

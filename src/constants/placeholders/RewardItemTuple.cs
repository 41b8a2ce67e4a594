namespace DraroZo.Avatar
{
    /// <summary>
    /// Containes all necessary information that can be send to the server to request RewardItems. 
    /// </summary>
    public struct RewardItemTuple
    {
        public int Id;
        public int MinValue;
        public int MaxValue;
        public float Chance;
        public string OptionalMessage;
    }
}

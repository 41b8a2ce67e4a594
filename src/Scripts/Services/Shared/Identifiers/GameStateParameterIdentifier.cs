namespace DraroZo.Services.Shared.Identifiers
{
    /// <summary>
    /// The keys of a GameStateUpdateRequestMessage's parameters.
    /// </summary>
    public enum GameStateParameterIdentifier
    {
        ID = 0,
        VALUE = 1
    }
}

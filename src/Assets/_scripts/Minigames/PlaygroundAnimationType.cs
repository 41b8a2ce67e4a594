namespace DraroZo.Playground
{
    /// <summary>
    /// Identifies the control method for animator parameters.
    /// </summary>
    public enum PlaygroundAnimationType
    {
        BOOL,
        TRIGGER,
        INT,
        FLOAT
    }
}

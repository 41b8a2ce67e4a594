/*
 * Kinds of input target; NONE is zero, the value of an unset field.
 */
namespace DraroZo {
    public enum InputTargetTypeIdentifier {
        NONE = 0,
        WORLD_INPUT = 1,
        UI_INPUT = 2
    }
}

namespace DraroZo.Avatar
{
    /// <summary>
    /// Marks an object (UI slot or world object) that a dragged object can be dropped on; InputController reports it as DragAndDropInput.CurrentTarget
    /// </summary>
    public interface IDragAndDropTarget
    {
    }
}

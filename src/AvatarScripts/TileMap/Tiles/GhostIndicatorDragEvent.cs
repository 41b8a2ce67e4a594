namespace DraroZo.Avatar
{
    /// <summary>
    /// Raised by drag and droppable objects when a drag begins, updates or ends
    /// </summary>
    public delegate void GhostIndicatorDragEvent(DragAndDropInput input);
}

/*
 * Drag states for a drawing board: None, pipe creation, reconnection and renaming, unit moves and
 * rotation, popup moves, board dragging, and preparatory states.
 */
namespace Sumo.GUI.Basic.Drawingboards
{
    enum DragEnum
    {
        None,
        CreatePipe,
        PipeReconnectInput,
        PipeReconnectOutput,
        UnitRename,
        PipeRename,
        PipePointDrag,
        PopupMove,
        UnitMove,
        PrepareUnitMove,
        CreateUnit,
        DragBoard,
        UnitRotate,
        PreparePopupMove,
        PrepareUnitMoveDisabled
    }
}

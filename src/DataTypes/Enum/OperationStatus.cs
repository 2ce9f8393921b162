/*
 * Two-state status of an operation: still in progress, or completed.
 */
namespace Dranetia.Phoenix.DataTypes.Enum
{
    public enum OperationStatus
    {
        InProgress,
        Completed
    }
}

/*
 * Declares no members, so any class can implement it as a marker.
 */
namespace Dranetia.Phoenix.Common.Util
{
    public interface IMemoryManager
    {
    }
}

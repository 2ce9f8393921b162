/*
 * Supplies the screen bounds, as a rectangle, for decoder output.
 */
using System.Drawing;

namespace Dranetia.Phoenix.Common.Util
{
    public interface IMonitorConfigRepository
    {
        Rectangle GetDecoderScreenBounds();
    }
}

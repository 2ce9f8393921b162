/*
 * Rotation in 90-degree steps, with None as the default zero value.
 */
namespace Dranetia.Phoenix.DataTypes.Video
{
    public enum VideoRotation
    {
        None,
        Rotate90,
        Rotate180,
        Rotate270
    }
}

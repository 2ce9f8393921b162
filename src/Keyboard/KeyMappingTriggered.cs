/*
 * Message announcing that a key binding fired for one action, carrying the press type it came
 * from.
 */
using Dranetia.Phoenix.DataTypes.Enum;

namespace Dranetia.Phoenix.Services.Keyboard
{
    public class KeyMappingTriggered : KeyMessageBase
    {
        public KeyMappingTriggered(PhoenixAction action, KeyPressType pressType = KeyPressType.Unspecified) : base(pressType)
        {
            Action = action;
        }

        public PhoenixAction Action { get; }
    }
}

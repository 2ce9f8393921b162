/*
 * Base for keyboard messages sent through the MVVM Light messenger; a receiver can set Handled to
 * stop the sender's further dispatch.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Dranetia.Phoenix.Services.Keyboard
{
    public abstract class KeyMessageBase : MessageBase
    {
        public enum KeyPressType
        {
            Down,
            Up,
            Unspecified
        }

        public KeyPressType PressType { get; set; }

        public bool Handled { get; set; }

        public KeyMessageBase(KeyPressType pressType = KeyPressType.Unspecified)
        {
            Handled = false;
            PressType = pressType;
        }
    }
}

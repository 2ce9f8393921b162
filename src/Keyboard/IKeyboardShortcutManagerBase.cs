/*
 * Contract for routing a pressed key combination; it returns whether any binding matched.
 */
namespace Dranetia.Phoenix.Services.Keyboard
{
    public interface IKeyboardShortcutManagerBase
    {
        bool OnKeypress(KeyCombination keys, KeyMessageBase.KeyPressType pressType);
    }
}

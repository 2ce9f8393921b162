/*
 * Immutable value that pairs a WPF key with modifier flags and compares by both fields, so it can
 * serve as a dictionary key. It converts to and from a two-string list and a display string.
 * FromKeyList reverses ToKeyList: element 0 is the key text and element 1 the modifier text, both
 * passed through the same WPF type converters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;

namespace Dranetia.Phoenix.Services.Keyboard
{
    public class KeyCombination : IEquatable<KeyCombination>
    {
        /// <summary>
        /// Sentinel with no key and no modifiers; by value it equals any other instance built from
        /// Key.None and ModifierKeys.None.
        /// </summary>
        public static readonly KeyCombination None = new KeyCombination(Key.None, ModifierKeys.None);

        private static readonly ModifierKeysConverter ModifierKeysConverter = new ModifierKeysConverter();
        private static readonly KeyConverter KeyConverter = new KeyConverter();

        public KeyCombination(Key key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Key Key { get; }

        public ModifierKeys Modifiers { get; }

        public string DisplayString
        {
            get { return new KeyGesture(Key, Modifiers).GetDisplayStringForCulture(CultureInfo.CurrentCulture); }
        }

        #region Equality members

        public bool Equals(KeyCombination other)
        {
            return !(other is null) && Key == other.Key && Modifiers == other.Modifiers;
        }

        public override bool Equals(object obj)
        {
            return obj is KeyCombination other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal combinations fall into the
            // same dictionary bucket.
            return (Key, Modifiers).GetHashCode();
        }

        #endregion

        public List<string> ToKeyList()
        {
            return new List<string>() {KeyConverter.ConvertToString(Key), ModifierKeysConverter.ConvertToString(Modifiers)};
        }

        public override string ToString()
        {
            // Example: Control with Key.S gives "Ctrl+S", while Key.S with no modifiers gives just
            // "S".
            if (Modifiers != ModifierKeys.None)
            {
                return $"{ModifierKeysConverter.ConvertToString(Modifiers)}+{KeyConverter.ConvertToString(Key)}";
            }
            else
            {
                return KeyConverter.ConvertToString(Key);
            }
        }

        public static KeyCombination FromKeyList(List<string> keys)
        {
            // A null list fails here too, because ?. makes its count null, and null never equals
            // 2.
            if (keys?.Count != 2)
            {
                throw new ArgumentException($"{nameof(keys)}");
            }
            return new KeyCombination((Key)KeyConverter.ConvertFromString(keys[0]), (ModifierKeys) ModifierKeysConverter.ConvertFromString(keys[1]));
        }
    }
}

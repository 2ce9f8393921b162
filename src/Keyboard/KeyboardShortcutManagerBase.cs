/*
 * Builds a map from key combinations to lists of actions and dispatches key presses as messenger
 * messages. UpdateCurrentBindings takes user preferences, else global ones, else built-in
 * defaults. It always seeds Escape with CloseSpeedDome, swaps the finished map in and passes the
 * chosen preferences to an overridable writer. OnKeypress looks up the map and sends one
 * KeyMappingTriggered per bound action until a receiver marks one handled. Subclasses supply both
 * preference sources.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Dranetia.Phoenix.Common.Extensions;
using Dranetia.Phoenix.Common.Logging;
using Dranetia.Phoenix.DataTypes.Enum;
using Dranetia.Serenity.Interfaces.Custom;


namespace Dranetia.Phoenix.Services.Keyboard
{
    public abstract class KeyboardShortcutManagerBase : IKeyboardShortcutManagerBase
    {
        public const string SHARED_USER_PREFERENCES_FILE = "SharedUserPreferences.json";
        
        /// <summary>
        /// Replaced as a whole once a new map is fully built, never filled in place.
        /// </summary>
        private IReadOnlyDictionary<KeyCombination, List<PhoenixAction>> CurrentBindings { get; set; }
        private IMessenger Messenger { get; }

        public string SharedUserPreferencesPath
        {
            get { return Path.Combine(Path.GetTempPath(), @"Dranetia\Shortcuts"); }
        }

        public string SharedUserPreferencesFullPath
        {
            get { return Path.Combine(SharedUserPreferencesPath, SHARED_USER_PREFERENCES_FILE); }
        }

        public KeyboardShortcutManagerBase(IMessenger messenger)
        {
            Messenger = messenger;
            // Starts empty, so OnKeypress returns false for every key until UpdateCurrentBindings
            // has run.
            CurrentBindings = new Dictionary<KeyCombination, List<PhoenixAction>>();
        }

        protected async Task UpdateCurrentBindings()
        {
            var preferences = await GetUserPreferences();
            // Falls back to global preferences when either the user object or its shortcut map is
            // missing.
            if (preferences?.KeyboardShortcuts == null)
            {
                preferences = await GetGlobalPreferences();
            }

            // Each value must be a two-string list as produced by ToKeyList, or FromKeyList
            // throws; Select is lazy, so that exception surfaces inside the loop below.
            var shortcuts = preferences?.KeyboardShortcuts?.Select(e => KeyValuePair.Create(e.Key, KeyCombination.FromKeyList(e.Value)));
            if (shortcuts == null)
            {
                shortcuts = DefaultKeyMappings.GetKeyboardDefaults();
            }

            // not assigning to empty KeyCombination.None since it will cause the user to not be able to bind
            // any action to {Key.None, ModifierKeys.None}.
            var bindings = new Dictionary<KeyCombination, List<PhoenixAction>>
            {
                { new KeyCombination(Key.Escape, ModifierKeys.None), new List<PhoenixAction>{ PhoenixAction.CloseSpeedDome } }
            };
            foreach (KeyValuePair<PhoenixAction, KeyCombination> item in shortcuts)
            {
                // Several actions can share one combination and keep insertion order; an action
                // bound to Escape is appended after CloseSpeedDome.
                if (bindings.TryGetValue(item.Value, out List<PhoenixAction> inner))
                {
                    inner.Add(item.Key);
                }
                else
                {
                    bindings.Add(item.Value, new List<PhoenixAction> { item.Key });
                }
            }

            CurrentBindings = bindings;
            
            // Receives the chosen preferences, which may be null or may lack shortcuts when the
            // defaults were used.
            WriteUserPreferencesToFile(preferences);
        }

        protected virtual void WriteUserPreferencesToFile(ISerPhxUserPreferences preferences) { }

        public bool OnKeypress(KeyCombination keys, KeyMessageBase.KeyPressType pressType)
        {
            Log.Debug($"Processing keypress {keys}");
            // Returns true whenever the combination is bound, whether or not any receiver handled
            // a message.
            if (CurrentBindings.TryGetValue(keys, out List<PhoenixAction> actions))
            {
                Log.Debug($"Keypress triggers one or more actions {actions.ToDelimitedString(",")}");
                foreach (PhoenixAction act in actions)
                {
                    var message = new KeyMappingTriggered(act, pressType);
                    Messenger.Send(message);
                
                    // Only send one action
                    if (message.Handled)
                        break;
                }
                
                return true;
            }

            return false;
        }
        /// <summary>
        /// Either source may return null; UpdateCurrentBindings treats that the same as having no
        /// shortcuts.
        /// </summary>
        protected abstract Task<ISerPhxUserPreferences> GetGlobalPreferences();
        protected abstract Task<ISerPhxUserPreferences> GetUserPreferences();
    }
}

/*
 * A Unity component that keeps the list of shortcut definitions and a list of subscriptions keyed
 * by action name. Every frame Update asks each definition whether it was pressed and runs every
 * subscription with that action name. Other code subscribes and unsubscribes through the static
 * instance. Subscriptions are plain entries matched by name, so several can share a shortcut, and
 * a subscription whose name no definition carries never runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Managers.ShortcutsManager
{
    /// <summary>
    /// The studio's named keyboard shortcuts. Each frame it reads the keyboard and calls the actions subscribed to
    /// every shortcut whose combination was pressed.
    /// </summary>
    public class ShortcutsManager : MonoBehaviour
    {
        public static ShortcutsManager instance { get; private set; }

        /// <summary>
        /// The list is serialized, so values saved on the component replace these defaults.
        /// Modifiers are matched exactly, so create-new-scene (Ctrl+N) and create-new-project
        /// (Ctrl+Shift+N) never both fire on one press.
        /// </summary>
        [SerializeField]
        private List<ShortcutCombination> shortcuts = new List<ShortcutCombination>
        {
            new ShortcutCombination("undo", KeyCode.Z, KeyCode.LeftControl),
            new ShortcutCombination("redo", KeyCode.Y, KeyCode.LeftControl),
            new ShortcutCombination("presentation-mode", KeyCode.F11),
            new ShortcutCombination("close-popup", KeyCode.Escape),
            new ShortcutCombination("submit-enter", KeyCode.Return),
            new ShortcutCombination("submit-numpad-enter", KeyCode.KeypadEnter),
            new ShortcutCombination("play-stop-clip", KeyCode.Space),
            new ShortcutCombination("record-clip", KeyCode.R, KeyCode.LeftControl),
            new ShortcutCombination("first-frame", KeyCode.Home),
            new ShortcutCombination("last-frame", KeyCode.End),
            new ShortcutCombination("next-frame", KeyCode.RightArrow),
            new ShortcutCombination("previous-frame", KeyCode.LeftArrow),
            new ShortcutCombination("increase-playback-speed", KeyCode.UpArrow, KeyCode.LeftShift),
            new ShortcutCombination("decrease-playback-speed", KeyCode.DownArrow, KeyCode.LeftShift),
            new ShortcutCombination("go-back-backspace", KeyCode.Backspace),
            new ShortcutCombination("go-back-mouse", KeyCode.Mouse3),
            new ShortcutCombination("delete", KeyCode.Delete),
            new ShortcutCombination("change-visibility", KeyCode.H),
            new ShortcutCombination("go-to-dashboard", KeyCode.D, KeyCode.LeftControl, KeyCode.LeftShift),
            new ShortcutCombination("create-new-project", KeyCode.N, KeyCode.LeftControl, KeyCode.LeftShift),
            new ShortcutCombination("create-new-scene", KeyCode.N, KeyCode.LeftControl),
        };

        private readonly List<ShortcutSubscriptionToken> _subscriptions = new List<ShortcutSubscriptionToken>();
        private ILogger _logger;

        private void Awake()
        {
            _logger = Logger.GetLogger<ShortcutsManager>();
            // The last component to wake becomes the instance.
            instance = this;
        }

        private void OnDestroy()
        {
            // Clears the instance only if no later component has replaced it.
            if (instance == this)
            {
                instance = null;
            }
        }

        private void Update()
        {
            foreach (var shortcut in shortcuts)
            {
                if (!shortcut.IsPressedThisFrame())
                {
                    continue;
                }
                // A copy is iterated, so actions may subscribe or unsubscribe while they run.
                foreach (var subscription in _subscriptions.Where(x => x.ActionName == shortcut.actionName).ToList())
                {
                    try
                    {
                        subscription.Action();
                    }
                    catch (Exception e)
                    {
                        // Each action's exception is logged, so the remaining actions and
                        // shortcuts still run this frame.
                        _logger.Error(e, "Keyboard shortcut {Shortcut} failed", shortcut.actionName);
                    }
                }
            }
        }

        public ShortcutCombination GetShortcutByActionName(string actionName)
        {
            return shortcuts.FirstOrDefault(x => x.actionName == actionName);
        }

        public ShortcutSubscriptionToken SubscribeToKeyboardShortcut(string actionName, Action action)
        {
            if (GetShortcutByActionName(actionName) == null)
            {
                // The logger is null before Awake, hence the null-conditional call. The
                // subscription is still added after the warning.
                _logger?.Warning("No keyboard shortcut named {Shortcut}", actionName);
            }
            var token = new ShortcutSubscriptionToken(actionName, action);
            _subscriptions.Add(token);
            return token;
        }

        public void UnsubscribeFromKeyboardShortcut(string actionName, Action action)
        {
            // Removes every entry with the same name and an equal delegate, so duplicate
            // subscriptions all go at once.
            _subscriptions.RemoveAll(x => x.ActionName == actionName && x.Action == action);
        }

        public void UnsubscribeFrom(List<ShortcutSubscriptionToken> tokens)
        {
            foreach (var token in tokens)
            {
                // Tokens are matched by reference. The caller's list is emptied afterwards so it
                // can be reused.
                _subscriptions.Remove(token);
            }
            tokens.Clear();
        }
    }
}

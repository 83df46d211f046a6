/*
 * Describes one shortcut as a key plus modifier keys and checks it against Unity's Input each
 * frame. IsPressedThisFrame matches modifiers by family, so left and right Ctrl, Shift or Alt
 * count the same, and it requires the held families to be exactly the wanted ones.
 * GetInputCombinationList turns the keys into display labels through KeyName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Studio2.Scripts.Managers.ShortcutsManager.DataStructures
{
    /// <summary>
    /// A named keyboard shortcut: a key pressed while all of its modifier keys are held.
    /// </summary>
    [Serializable]
    public class ShortcutCombination
    {
        public string actionName;
        public KeyCode key;
        /// <summary>
        /// Defaults to an empty array, so instances made by the parameterless constructor check and
        /// display with no modifiers.
        /// </summary>
        public KeyCode[] modifiers = new KeyCode[0];

        public ShortcutCombination()
        {
        }

        public ShortcutCombination(string actionName, KeyCode key, params KeyCode[] modifiers)
        {
            this.actionName = actionName;
            this.key = key;
            this.modifiers = modifiers;
        }

        /// <summary>True in the frame the key goes down while the modifiers (either side) are held and no other modifier is.</summary>
        public bool IsPressedThisFrame()
        {
            if (!Input.GetKeyDown(key))
            {
                return false;
            }
            // Only the Ctrl, Shift and Alt families are checked, and a modifier outside them is
            // ignored here.
            foreach (var modifier in new[] { KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.LeftAlt })
            {
                var wanted = modifiers.Any(m => Side(m) == modifier);
                // A family that is held but not wanted also rejects. For Ctrl+Z, pressing
                // Ctrl+Shift+Z returns false, while RightControl+Z still matches.
                if (wanted != (Input.GetKey(modifier) || Input.GetKey(OtherSide(modifier))))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The keys to show, modifiers first: "Ctrl", "Shift", "Z".</summary>
        public List<string> GetInputCombinationList()
        {
            // Modifiers keep their array order, for example Ctrl, Shift, D.
            return modifiers.Select(KeyName).Append(KeyName(key)).ToList();
        }

        private static KeyCode Side(KeyCode modifier)
        {
            switch (modifier)
            {
                case KeyCode.RightControl: return KeyCode.LeftControl;
                case KeyCode.RightShift: return KeyCode.LeftShift;
                case KeyCode.RightAlt: return KeyCode.LeftAlt;
                default: return modifier;
            }
        }

        private static KeyCode OtherSide(KeyCode leftModifier)
        {
            switch (leftModifier)
            {
                case KeyCode.LeftControl: return KeyCode.RightControl;
                case KeyCode.LeftShift: return KeyCode.RightShift;
                // This is only called with the three left keys, so the default stands for LeftAlt.
                default: return KeyCode.RightAlt;
            }
        }

        private static string KeyName(KeyCode keyCode)
        {
            switch (keyCode)
            {
                case KeyCode.LeftControl:
                case KeyCode.RightControl: return "Ctrl";
                case KeyCode.LeftShift:
                case KeyCode.RightShift: return "Shift";
                case KeyCode.LeftAlt:
                case KeyCode.RightAlt: return "Alt";
                case KeyCode.Escape: return "Esc";
                case KeyCode.Return: return "Enter";
                case KeyCode.KeypadEnter: return "Num Enter";
                case KeyCode.LeftArrow: return "←";
                case KeyCode.RightArrow: return "→";
                case KeyCode.UpArrow: return "↑";
                case KeyCode.DownArrow: return "↓";
                case KeyCode.Mouse3: return "Mouse Back";
                // Other keys show their enum name, such as Z or F11.
                default: return keyCode.ToString();
            }
        }
    }
}

/*
 * Shows one instance of keyPrefab per key string, placed under container, or under this object
 * when no container is set; the views are tracked so the next SetShortcutsList call or
 * ClearShortcutsList destroys them first.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts
{
    /// <summary>
    /// Shows the keys of a keyboard shortcut, one key view (a copy of <see cref="keyPrefab"/> with its text) per key.
    /// </summary>
    public class ShortcutKeysManager : MonoBehaviour
    {
        [SerializeField] private GameObject keyPrefab;
        [SerializeField] private Transform container;

        private readonly List<GameObject> _keyViews = new List<GameObject>();

        public bool IsEmpty()
        {
            return _keyViews.Count == 0;
        }

        public void SetShortcutsList(List<string> keys)
        {
            ClearShortcutsList();
            foreach (var key in keys)
            {
                var keyView = Instantiate(keyPrefab, container != null ? container : transform);
                keyView.name = key;
                // Only the first TMP_Text, including ones on inactive children, receives the key;
                // a prefab without text still yields a view named after the key.
                var text = keyView.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault();
                if (text != null)
                {
                    text.text = key;
                }
                keyView.SetActive(true);
                _keyViews.Add(keyView);
            }
        }

        public void ClearShortcutsList()
        {
            foreach (var keyView in _keyViews)
            {
                // Destroy takes effect at the end of the frame, so IsEmpty already reports true
                // while the objects still exist.
                Destroy(keyView);
            }
            _keyViews.Clear();
        }
    }
}

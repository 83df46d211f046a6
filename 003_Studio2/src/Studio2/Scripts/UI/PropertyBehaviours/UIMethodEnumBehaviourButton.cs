/*
 * Makes the Button on the same object call SetEnumMethod when clicked. The component also runs in
 * edit mode, but the click listener is added only in play mode. In the editor, Awake just caches
 * the button and checks that it belongs to this object. OnDestroy removes the listener.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;
using UnityEngine.UI;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.UI
{
    [RequireComponent(typeof(Button))]
    [ExecuteAlways]
    public class UIMethodEnumBehaviourButton : UIMethodEnumBehaviour
    {
        [Studio2.CustomInspector.ReadOnlyAttribute()]
        public Button button;

        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<UIMethodEnumBehaviourButton>().WithUnityContext(this);

            button = GetComponent<Button>();
            if (button == null)
            {
                _logger.Error("Button component for couldn't be found in {@Transform}", transform);
                return;
            }

            if (!Application.isPlaying)
            {
                if(button?.gameObject != gameObject)
                {
                    _logger.Error("Mismatch between reference game objects in {@Transform}", transform);
                    return;

                }
            }
            else
            {
                // Added only while playing, so edit-mode Awake calls never pile up click
                // listeners.
                button.onClick.AddListener(SetEnumMethod);
            }
        }

        private void OnDestroy()
        {
            if (button != null)
            {
                button?.onClick.RemoveListener(SetEnumMethod);
            }
        }
    }
}

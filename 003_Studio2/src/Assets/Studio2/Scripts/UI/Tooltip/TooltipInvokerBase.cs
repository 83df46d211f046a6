using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.UI.Tooltip
{
    /// <summary>
    /// Shows a tooltip while the pointer hovers this element: after <see cref="ShowDelay"/> of hovering it asks
    /// <see cref="RequestShowTooltip"/> to show it at the pointer, and hides it <see cref="HideDelay"/> after the
    /// pointer left. With TooltipsManager.FollowMouseOnHover the tooltip follows the pointer.
    /// </summary>
    public abstract class TooltipInvokerBase : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private float? _showDelay;
        private float? _hideDelay;
        private Coroutine _pending;

        public float ShowDelay
        {
            get => _showDelay ?? TooltipsManager.ShowDelay;
            set => _showDelay = value;
        }

        public float HideDelay
        {
            get => _hideDelay ?? TooltipsManager.HideDelay;
            set => _hideDelay = value;
        }

        public bool TooltipIsOn { get; private set; }

        protected virtual void Awake()
        {
        }

        protected virtual void OnDisable()
        {
            StopPending();
            HideNow();
        }

        protected virtual void Update()
        {
            if (TooltipIsOn && TooltipsManager.FollowMouseOnHover)
            {
                TooltipsManager.SetTooltipPosition(Input.mousePosition);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            StopPending();
            if (!TooltipIsOn)
            {
                _pending = StartCoroutine(AfterDelay(ShowDelay, ShowNow));
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            StopPending();
            if (TooltipIsOn)
            {
                _pending = StartCoroutine(AfterDelay(HideDelay, HideNow));
            }
        }

        /// <summary>Shows the tooltip with this element's content; false when there is nothing to show.</summary>
        protected abstract bool RequestShowTooltip();

        private void ShowNow()
        {
            TooltipIsOn = RequestShowTooltip();
            if (TooltipIsOn)
            {
                TooltipsManager.SetTooltipPosition(Input.mousePosition);
            }
        }

        private void HideNow()
        {
            if (!TooltipIsOn)
            {
                return;
            }
            TooltipIsOn = false;
            TooltipsManager.HideTooltip(this);
        }

        private void StopPending()
        {
            if (_pending != null)
            {
                StopCoroutine(_pending);
                _pending = null;
            }
        }

        private IEnumerator AfterDelay(float delay, System.Action action)
        {
            yield return new WaitForSeconds(delay);
            _pending = null;
            action();
        }
    }
}

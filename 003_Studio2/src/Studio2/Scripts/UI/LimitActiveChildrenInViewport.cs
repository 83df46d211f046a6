/*
 * Watches a UI container's size and works out how many fixed-width children fit across its width,
 * then passes that count to an optional rule and to event subscribers. The constructor hooks the
 * parent's dimensions-changed callback and adds the callback component if it is missing. Each size
 * change computes floor(width / (childWidth + spacing)) and reports only when the result differs
 * from the cached count. Dispose unhooks the handler.
 */
using System;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.Utilities.UnityComponentUtilities;
using Serilog;
using Studio2.Scripts.FilteredEventLists;
using UnityEngine;
using UnityEngine.UI;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.UI
{
    public class LimitActiveChildrenInViewport : IDisposable
    {
        private readonly GameObject _parentContainer;
        private readonly UnityRectTransformCallbacks _parentRectTransformCallbacks;
        private readonly float _childWidth;
        private readonly float _elementsSpacing;

        private float _currentParentWidth;
        /// <summary>
        /// Starts at 0, so a first calculation that also gives 0 raises no event.
        /// </summary>
        private int _cachedChildrenCountFittingInsideParent;

        private readonly IMaxInstancedElementsRule _rule;
        private readonly ILogger _logger = Logger.GetLogger<LimitActiveChildrenInViewport>();

        public event EventHandler<int> onMaxVisibleChildrenChanged;

        public LimitActiveChildrenInViewport(GameObject parentContainer, GameObject instancePrefab,
            Transform instancerContainer, IMaxInstancedElementsRule rule = null)
            : this(parentContainer, GetPrefabSourceWidth(instancePrefab), GetContainerSpacing(instancerContainer), rule) { }

        public LimitActiveChildrenInViewport(GameObject parentContainer, float childWidth, float elementsSpacing,
            IMaxInstancedElementsRule rule = null)
        {
            _parentContainer = parentContainer;
            _rule = rule;
            _childWidth = childWidth;
            _elementsSpacing = elementsSpacing;
            // The parent's RectTransform is required because every calculation reads its rect
            // width.
            if (!_parentContainer.TryGetComponent(out RectTransform _))
            {
                throw new MissingComponentException("Missing component RectTransform in parent container");
            }
            if (!_parentContainer.TryGetComponent(out _parentRectTransformCallbacks))
            {
                _parentRectTransformCallbacks = parentContainer.AddComponent<UnityRectTransformCallbacks>();
            }
            _parentRectTransformCallbacks.onRectTransformDimensionsChanged += ParentRectTransform_OnDimensionsChanged;
        }

        public void Dispose()
        {
            if (_parentRectTransformCallbacks != null)
            {
                _parentRectTransformCallbacks.onRectTransformDimensionsChanged -=
                    ParentRectTransform_OnDimensionsChanged;
            }
        }

        private static float GetContainerSpacing(Transform instancerContainer)
        {
            if (instancerContainer.TryGetComponent(out HorizontalOrVerticalLayoutGroup component))
            {
                return component.spacing;
            }
            throw new MissingComponentException("Missing component HorizontalOrVerticalLayoutGroup in instancer container");
        }

        private static float GetPrefabSourceWidth(GameObject instancePrefab)
        {
            if (instancePrefab.TryGetComponent(out LayoutElement component))
            {
                // A negative minWidth is clamped to 0. With spacing also 0 the divisor is 0, which
                // leads to a count of 0 rather than a division.
                return Math.Max(component.minWidth, 0);
            }
            throw new MissingComponentException("Missing component LayoutElement in instance prefab");
        }

        private void CalculateNumberOfChildrenFittingInParent()
        {
            if (_parentContainer == null)
            {
                throw new NullReferenceException(nameof(_parentContainer));
            }
            float currentParentWidth = _parentContainer.GetRectTransform().rect.width;

            // A negative input forces the count to 0 and skips the equality check below, so the
            // rule and subscribers are notified even when the cached count was already 0.
            if (currentParentWidth < 0f || _childWidth < 0f || _elementsSpacing < 0f)
            {
                _logger.Error($"LimitActiveChildrenInViewport: An input value was wrongly negative!\n" +
                               $"Parent width: {currentParentWidth}\n" +
                               $"Child width: {_childWidth}\n" +
                               $"Elements spacing: {_elementsSpacing}");
                _cachedChildrenCountFittingInsideParent = 0;
            }
            else
            {
                int fittingChildrenCount = 0;
                // This guard prevents division by zero. For example, width 500, child 100 and
                // spacing 20 give floor(500 / 120) = 4.
                if (currentParentWidth != 0 && _childWidth + _elementsSpacing != 0)
                {
                    fittingChildrenCount = (int)Mathf.Floor(currentParentWidth / (_childWidth + _elementsSpacing));
                }

                // Resizes too small to change the whole-child count stop here, which avoids
                // repeated rule updates and events.
                if (fittingChildrenCount == _cachedChildrenCountFittingInsideParent)
                {
                    // Size of parent didn't exceed next viewport to another child since changes were too small, 
                    // no change is needed
                    return;
                }

                _cachedChildrenCountFittingInsideParent = fittingChildrenCount;
            }

            UpdateMaxFilterRange(_cachedChildrenCountFittingInsideParent);
            // Subscribers receive the new count after the rule has already been updated with it.
            onMaxVisibleChildrenChanged?.Invoke(this, _cachedChildrenCountFittingInsideParent);
        }
        
        private void ParentRectTransform_OnDimensionsChanged(object sender, EventArgs e)
        {
            CalculateNumberOfChildrenFittingInParent();
        }
        
        private void UpdateMaxFilterRange(int maxRange)
        {
            // Without a rule, only event subscribers learn of the new count.
            _rule?.UpdateMaxRangeValue(maxRange);
        }
    }
}

using System;

namespace Entities.Helper
{
    /// <summary>
    /// A named feature flag a UI element can follow.
    /// </summary>
    public class FeatureFlagForUI
    {
        private readonly Func<bool> _isEnabled;

        public string Name { get; }

        public FeatureFlagForUI(string name, Func<bool> isEnabled)
        {
            Name = name;
            _isEnabled = isEnabled;
        }

        public bool IsEnabled() => _isEnabled();
    }
}

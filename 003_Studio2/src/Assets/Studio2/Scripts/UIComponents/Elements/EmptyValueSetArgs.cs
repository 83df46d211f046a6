using System;

namespace Assets.Studio2.Scripts.UIComponents.Elements
{
    /// <summary>A measurement field was emptied: while typing, or committed empty (the field is to be cleared).</summary>
    public class EmptyValueSetArgs : EventArgs
    {
        public EmptyValueSetArgs(bool clearInputField)
        {
            ClearInputField = clearInputField;
        }

        public bool ClearInputField { get; }
    }
}

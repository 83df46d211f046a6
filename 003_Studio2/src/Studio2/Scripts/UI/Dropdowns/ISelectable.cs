/*
 * Contract, internal to this assembly, for an element that raises a typed event when an element is
 * selected.
 */
using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.Dropdowns
{
    interface ISelectable<T>
    {
        public event EventHandler<T> onElementSelected;
    }
}

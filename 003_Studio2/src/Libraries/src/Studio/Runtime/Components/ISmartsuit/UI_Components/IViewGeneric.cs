/*
 * Untyped view contract that reports its data Type, takes data as object, and hears when its entry
 * is destroyed.
 */
using System;
using UnityEngine;

namespace Jalvorix.Smartsuit.Studio
{
    public interface IViewGeneric
    {
        GameObject gameObject { get; }
        Type       GetDataType();
        void       InitializeData(object value);
        void       OnEntryDestroyed();
    }
}

using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary that Unity keeps as a serialized field of a component (filled in the inspector or by code).
/// </summary>
[Serializable]
public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}

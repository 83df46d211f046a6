/*
 * Declares a contract for an object that raises onValueChanged and exposes its GameObject.
 */
using UnityEngine;

public interface ISerializedProperty
{
    event System.EventHandler onValueChanged;
    GameObject gameObject { get; }
}

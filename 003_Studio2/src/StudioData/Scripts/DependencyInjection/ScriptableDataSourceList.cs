/*
 * ScriptableObject base holding one public EventList of T, created empty for each asset.
 */
using Entities.Abstractions.Generics;
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    public abstract class ScriptableDataSourceList<T> : ScriptableObject
    {
        public EventList<T> source = new EventList<T>();
    }
}

/*
 * Lazy holder whose Value getter asks DependencySolver to fill the protected value field on first
 * read, using the key given at construction; StudioInjectableValue fixes the key type to
 * StudioInjectionKey.
 */
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Studio2.Scripts.DependencyInjection
{ 
    public class InjectableValue<T, K> 
    {
        protected readonly T value;
        private readonly K key;

        public InjectableValue(K key)
        {
            this.key = key;
            value = default(T);
        }

        public T Value
        {
            get
            {
                if (value == null)
                {
                    // GetType returns the runtime type, such as StudioInjectableValue<T>, and
                    // reflection finds protected fields of a base class but not private ones, so
                    // the field must stay protected.
                    var @field = GetType().GetField("value",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
               
                    DependencySolver.Solve(this, @field, key);
                }
                return value;

            }
        }
    }

    public class StudioInjectableValue<T> : InjectableValue<T, StudioInjectionKey>
    {
        public StudioInjectableValue(StudioInjectionKey key) : base(key) { }
    }
    
}

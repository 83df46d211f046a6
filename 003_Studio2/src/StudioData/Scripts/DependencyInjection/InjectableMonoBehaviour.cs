/*
 * On Awake, hands this component to DependencySolver.Solve, passing false as the second argument.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Studio2.Scripts.DependencyInjection
{
    public class InjectableMonoBehaviour : SerializedSealedMonoBehaviour
    {
        
        protected override  void Awake()
        {
         
            DependencySolver.Solve(this, false);
        }
    }
}

using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    /// <summary>
    /// Base of the program's behaviours whose dependencies are injected: injection is done when its Awake returns.
    /// </summary>
    public abstract class SerializedMonoBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
            DependencySolver.Solve(this, false);
        }
    }
}

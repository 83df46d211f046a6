using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    /// <summary>
    /// Owner of a <see cref="ThreadQueue"/>: its queued work stops once the owner is no longer alive.
    /// </summary>
    public interface IThreadOwner
    {
        GameObject gameObject { get; }
        bool Alive();
    }
}

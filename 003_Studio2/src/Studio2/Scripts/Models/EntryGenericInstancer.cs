using System.Collections.Generic;
using System.Linq;
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Models
{
    /// <summary>
    /// An instancer whose entry views are of type <typeparamref name="T"/>: keeps them in <see cref="entries"/>
    /// (in creation order) and offers typed hooks for their creation and destruction. The <see cref="IAmInstantiated"/>
    /// components of an entry view are told when it has been instantiated (or taken from a pool) and when it is destroyed
    /// (or returned to it).
    /// </summary>
    public class EntryGenericInstancer<T> : ObjectGenericInstancer where T : class
    {
        private readonly List<T> _entries = new List<T>();

        protected List<T> entries => _entries;

        protected sealed override void OnEntryToBeCreated(IViewGeneric entry)
        {
            var typedEntry = entry as T;
            _entries.Add(typedEntry);
            foreach (var instantiated in entry.gameObject.GetComponentsInChildren<IAmInstantiated>(true))
            {
                instantiated.OnInstantiate();
            }
            OnEntryToBeCreated(typedEntry);
        }

        protected sealed override void OnEntryToBeDestroyed(IViewGeneric entry)
        {
            var typedEntry = entry as T;
            _entries.Remove(typedEntry);
            OnEntryToBeDestroyed(typedEntry);
            foreach (var instantiated in entry.gameObject.GetComponentsInChildren<IAmInstantiated>(true))
            {
                instantiated.OnDestroyed();
            }
        }

        protected virtual void OnEntryToBeCreated(T entry) { }

        protected virtual void OnEntryToBeDestroyed(T entry) { }

        /// <summary>True when at least one entry view is shown.</summary>
        public bool HasVisibleEntries()
        {
            return _entries.OfType<IViewGeneric>().Any(x => x.gameObject != null && x.gameObject.activeSelf);
        }
    }
}

/*
 * Reuses views from a shared GenericPool instead of instantiating and destroying one per item.
 * SetSharedPool gives the pool this instancer's callbacks: new views are real clones, released
 * views are deactivated and detached, and discarded views are destroyed. Getting an entry
 * reparents a pooled view under the container. Removing an entry returns it to the pool unless
 * destruction is forced.
 */
using System.Collections.Generic;
using Entities.Abstractions.Events;
using Entities.Abstractions.Generics;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Models
{
    public class PoolEntryGenericInstancer<T> : EntryGenericInstancer<T> where T : class, IViewGeneric
    {
        protected GenericPool<T> sharedGenericPool { get; private set; }
        Transform poolParent;

        public void SetSharedPool(GenericPool<T> genericPool)
        {
            sharedGenericPool = genericPool;
            // InitializeEntries replaces the pool's ObjectPool, so the callbacks of the last
            // instancer to call this are the ones the shared pool uses.
            sharedGenericPool.InitializeEntries(CreateNewEntry, ResetEntry, ForceDestroyItem, 10);
        }

        public void ClearEntries()
        {
            Dispose(true);
            sharedGenericPool?.Clear();
        }

        private T CreateNewEntry()
        {
            var item = base.InstantiateEntry();
            item.gameObject.SetActive(true);

            return item as T;
        }
        void ResetEntry(IViewGeneric item)
        {
            item.gameObject.SetActive(false);
            item.gameObject.name = $"{prefab.gameObject.name}_Clone";
            // Detached to the scene root with worldPositionStays false while the view waits in the
            // pool.
            item.gameObject.transform.SetParent(null, false);
            item.gameObject.transform.SetAsLastSibling();
        }

        void ForceDestroyItem(IViewGeneric listItem)
        {
            if (listItem == null)
            {
                return;
            }
            Destroy(listItem.gameObject);
        }

        protected override IViewGeneric InstantiateEntry()
        {
            var item = sharedGenericPool.Get() as IViewGeneric;
            item.gameObject.name = $"{ENTRY_PREFIX}{prefab.gameObject.name}";
            item.gameObject.transform.SetParent(container, false);
            item.gameObject.transform.localScale = Vector3.one;
            item.gameObject.SetActive(true);

            return item;
        }

        /// <summary>
        /// Unlike the base method, an unmapped item is left alone, and OnEntryDestroyed runs after
        /// the view has been returned or destroyed.
        /// </summary>
        protected override void DestroyItem(object listItem, bool forceDestroy = false)
        {
            var entry = GuardForEntry(listItem);
            if (entry == null)
            {
                return;
            }
            if (!forceDestroy)
            {
                sharedGenericPool.Return(entry as T);
            }
            else
            {
                ForceDestroyItem(entry);
            }
            
            entry.OnEntryDestroyed();
            OnEntryToBeDestroyed(entry);
            objectToGameObject.Remove(listItem);
        }
    }
}

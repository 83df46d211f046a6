/*
 * Wraps Unity's ObjectPool for instances of T. Get, Return and PoolCount only work after
 * InitializeEntries has built the pool.
 */
using UnityEngine.Pool;
using System;

namespace Studio2.Scripts.Models
{
    public class GenericPool<T> where T : class
    {
        public GenericPool(int initialPoolCount = 0)
        {
            
        }

        public void Clear()
        {

        }

        public void InitializeEntries(Func<T> objectGenerator, Action<T> resetEntry, Action<T> destroyEntry, int initialCount)
        {
            // resetEntry runs on each release and destroyEntry when the pool discards an item.
            // Calling this again replaces the pool.
            _pool = new ObjectPool<T>(objectGenerator, null, resetEntry, destroyEntry, collectionCheck:true);
        }

        public T Get()
        {
            return _pool.Get();
        }

        public void Return(T item)
        {
            _pool.Release(item);
        }

        ObjectPool<T> _pool;

        public int PoolCount => _pool.CountAll;
    }
}

/*
 * Builds and keeps one child view GameObject per item of a read-only event list. SetDataSource
 * assigns DataSource once, wrapping the list in a FilteredReadOnlyEventList when filterRuleType
 * names a rule. The setter then instantiates a prefab clone under container for each item and
 * subscribes to the list's add, remove and move events. objectToGameObject maps each data item to
 * its view and is what removal, moving and teardown look up. Dispose destroys the views,
 * unsubscribes and clears the data source, so that a new source can be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Events;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;
using ILogger = Serilog.ILogger;
using Serilog;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.DependencyInjection;

namespace Studio2.Scripts.Models
{
    public class ObjectGenericInstancer : InjectableMonoBehaviour
    {
        /// <summary>
        /// Prefix given to each instantiated view's name; for example, a prefab named Row yields
        /// Entry_Row.
        /// </summary>
        protected string ENTRY_PREFIX = "Entry_";

        [SerializeField]
        protected Transform container;  // View input fields where to instantiate the Item
        [SerializeField]
        protected GameObject prefabSource;
        public RuleType filterRuleType;

        protected IViewGeneric prefab;                          //This is the prefab that will be instantiated as a child of the container and the prefab used when instantiating the next child
        /// <summary>
        /// Keyed by the data item itself, so each item has at most one view. CreateEntry throws on
        /// a duplicate.
        /// </summary>
        protected readonly Dictionary<object, GameObject> objectToGameObject = new Dictionary<object, GameObject>();
        private ILogger _logger;
        private IReadOnlyEventList _dataSource;
        public FilteredEventListRuleObject FilterRule { get; protected set; }
        /// <summary>
        /// Can be assigned only while no source is set. Assigning runs CreateEntries at once, so
        /// prefab and container must already be usable. Dispose resets the backing field to allow a
        /// new source.
        /// </summary>
        protected IReadOnlyEventList DataSource
        {
            get => _dataSource;
            private set
            {
                if(_dataSource is not null)
                {
                    throw new InvalidOperationException("You can only set the _datasource once");
                }

                _dataSource = value;
                CreateEntries();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<ObjectGenericInstancer>().WithUnityContext(this);
            // SetPrefab throws when prefabSource is not assigned in the editor, so the component
            // fails here rather than on the first item.
            SetFilterRuleFromRuleType();
            SetPrefab();
            if (container == null)
            {
                container = transform;
            }
        }

        protected virtual void OnDestroy()
        {
            Dispose(false);
        }

        /// <summary>
        /// forceDestroy is handed on to each DestroyItem call. The wrapper list is disposed only
        /// when filtering is on, since that is when SetDataSource creates it.
        /// </summary>
        public void Dispose(bool forceDestroy = false)
        {
            DestroyEntries(forceDestroy);
            RemoveDataSourceHandlers();
            if(filterRuleType != RuleType.NoRule)
            {
                if(DataSource is FilteredReadOnlyEventList filtered)
                {
                    filtered.Dispose();
                }
            }
            _dataSource = null;
        }

        public GameObject GetPrefabSource()
        {
            return prefabSource;
        }

        protected void SetPrefabSource(GameObject prefabSource)
        {
            this.prefabSource = prefabSource;
            SetPrefab();
        }

        private void SetPrefab()
        {
            if (prefabSource == null)
            {
                throw new NullReferenceException("Prefab is null in editor");
            }
            // prefab is null when the object has no component implementing IViewGeneric, and
            // InstantiateEntry then throws.
            prefab = prefabSource.GetComponent<IViewGeneric>();
        }

        public void SetDataSource(IReadOnlyEventList newDatasource)
        {
            // A FilterRule that is already present, for instance from SetFilterRule, is kept
            // because the lookup only runs when FilterRule is null. Assigning DataSource throws if
            // a source is already set.
            if(filterRuleType != RuleType.NoRule)
            {
                SetFilterRuleFromRuleType();
                var filteredDatasource = new FilteredReadOnlyEventList(FilterRule, newDatasource);
                DataSource = filteredDatasource;
            }
            else
            {
                DataSource = newDatasource;
            }
        }        
        
        private void SetFilterRuleFromRuleType()
        {
            // No lookup is done for NoRule or FilteredListUnitTestsRule, so FilterRule stays as it
            // was for those.
            if(FilterRule is null && filterRuleType != RuleType.NoRule && filterRuleType != RuleType.FilteredListUnitTestsRule)
            {
                FilterRule = FilteredEventListRuleManager.filterRules[filterRuleType];
            }
        }

        protected void SetFilterRule(FilteredEventListRuleObject filteredEventListRuleObject)
        {
            // Switching to ManuallySetFilterRule makes SetDataSource wrap the next source with
            // this rule instead of one from FilteredEventListRuleManager.
            filterRuleType = RuleType.ManuallySetFilterRule;
            FilterRule = filteredEventListRuleObject;
        }

        /// <summary>
        /// Handlers are removed before CreateEntries adds them again, so each event is handled once
        /// rather than twice.
        /// </summary>
        protected void ReInitializeDatasource()
        {
            DestroyEntries(false);
            RemoveDataSourceHandlers();
            CreateEntries();
        }

        protected void CreateEntries()
        {
            foreach (var value in DataSource)
            {
                // Null items are logged and skipped rather than given a view.
                if(value is not null)
                {
                    CreateEntry(value);
                }
                else
                {
                    _logger.Error("Item in {@DataSource} is null", DataSource);
                }
            }

            AddListenersToDatasource();
        }

        private void AddListenersToDatasource()
        {
            // A filtered source is followed through onObjectAddedAt so that new views can be
            // placed at the item's index. An unfiltered source is followed through onObjectAdded,
            // which carries no index.
            if(filterRuleType != RuleType.NoRule)
            {
                _dataSource.onObjectAddedAt += _dataSource_onObjectAddedAt;
            }
            else
            {
                _dataSource.onObjectAdded += DataSource_onObjectAdded;
            }
            _dataSource.onObjectRemoved += DataSource_onObjectRemoved;
            _dataSource.onObjectMoved += DataSource_onObjectMoved;
        }

        private void CreateEntry(object value)
        {
            if (value == null)
            {
                _logger.Error("Trying to create a null entry", transform);
                return;
            }
            if (objectToGameObject.ContainsKey(value))
            {
                throw new InvalidOperationException("Item already exist in list");
            }

            if (prefab == null) // in case the awake hasn't been called first. 
            {
                SetPrefab();
            }

            IViewGeneric entry;

            // The prefab's data type must equal the source's type or derive from it. Example: a
            // source of object items accepts a prefab for any type, while a source typed to a
            // specific class rejects a prefab typed to object, and that item gets no view.
            if (!DataSource.GetDataType().IsAssignableFrom(prefab.GetDataType()))
            {
                var prefabType = prefab.GetDataType();
                var dataSourceType = DataSource.GetDataType();

                _logger.Error($"Data types between view and data source don't match!!! - {name}\n Source expected {dataSourceType} but found prefab of {prefabType}", transform);
                return;
            }
            entry = InstantiateEntry();
            entry.InitializeData(value);
            // The mapping is stored before OnEntryToBeCreated runs, so subclasses see the item
            // already registered.
            objectToGameObject.Add(value, entry.gameObject);
            OnEntryToBeCreated(entry);
        }

        protected virtual IViewGeneric InstantiateEntry()
        {
            if (container == null)
            {
                throw new NullReferenceException("container");
            }
            if (prefab == null)
            {
                throw new NullReferenceException("prefab");
            }
            var item = Instantiate(prefab.gameObject, container).GetComponent<IViewGeneric>();
            item.gameObject.name = $"{ENTRY_PREFIX}{prefab.gameObject.name}";
            item.gameObject.transform.localScale = Vector3.one;

            return item;
        }

        protected virtual void DestroyEntries(bool forceDestroy = false)
        {
            foreach (var kvp in objectToGameObject.ToList())  // ToList makes a copy that doesn't alter the original in the foreach loop - must needs to be a new copy of the list to clear dictionary
            {
                // Views already destroyed elsewhere compare equal to null in Unity and are
                // skipped, so their keys stay in objectToGameObject.
                if (kvp.Value != null)
                {
                    DestroyItem(kvp.Key, forceDestroy);
                }
            }
        }

        private void RemoveDataSourceHandlers()
        {
            if (_dataSource == null)
            {
                return;
            }

            // This branch must match the one taken in AddListenersToDatasource, so filterRuleType
            // has to stay unchanged between subscribing and unsubscribing.
            if(filterRuleType != RuleType.NoRule)
            {
                _dataSource.onObjectAddedAt -= _dataSource_onObjectAddedAt;
            }
            else
            {
                _dataSource.onObjectAdded -= DataSource_onObjectAdded;
            }
            _dataSource.onObjectRemoved -= DataSource_onObjectRemoved;
            _dataSource.onObjectMoved -= DataSource_onObjectMoved;
        }

        protected virtual void OnEntryToBeCreated(IViewGeneric entry) { }

        protected virtual void OnEntryToBeDestroyed(IViewGeneric entry) { }

        protected virtual void DestroyItem(object listEntry, bool forceDestroy = false)
        {
            // When no view is found, the item is handed to Destroy as a GameObject.
            var entry = GuardForEntry(listEntry);
            if (entry == null)
            {
                Destroy((listEntry as GameObject)); // Fallback
                return;
            }
            entry.OnEntryDestroyed();
            OnEntryToBeDestroyed(entry);
            // Object.Destroy takes effect at the end of the frame, but the mapping is removed at
            // once, so the same item can be given a new view right away.
            Destroy(entry.gameObject);
            objectToGameObject.Remove(listEntry);
        }

        /// <summary>
        /// Returns the item itself if it is a view, null if it was never mapped, and otherwise the
        /// mapped GameObject's IViewGeneric. A null item, or a mapping to a destroyed GameObject,
        /// throws.
        /// </summary>
        protected virtual IViewGeneric GuardForEntry(object listEntry)
        {
            if (listEntry == null)
            {
                throw new NullReferenceException("object shouldnt be null");
            }
            var entry = listEntry as IViewGeneric;
            if (entry != null)
            {
                return entry;
            }

            if (!objectToGameObject.ContainsKey(listEntry))
            { // No problem if it is just because it is a destroyed object
                return null;
            }
            if (objectToGameObject[listEntry] == null)
            {
                //Problem, this exist in dictionary, but with an empty result. May happen if destroyed elsewhere. 
                throw new NullReferenceException(listEntry + ": Possible leftover entry in dictionary");
            }
            return objectToGameObject[listEntry].GetComponent<IViewGeneric>();
        }

        public void FilterDataSource()
        {
            // Only a source that SetDataSource wrapped can be refiltered; an unfiltered source is
            // left alone.
            if(filterRuleType != RuleType.NoRule)
            {
                if(DataSource is FilteredReadOnlyEventList filtered)
                {
                    filtered.UpdateFilteredList();
                }
            }
        }

        private void DataSource_onObjectRemoved(object sender, object listEntry)
        {
            // The view work for removals and additions is passed to AsyncThread.RunOnMainThread
            // rather than done in the handler itself.
            AsyncThread.RunOnMainThread(() =>
            {
                DestroyItem(listEntry);
            });
        }

        private void DataSource_onObjectAdded(object sender, object listEntry)
        {
            AsyncThread.RunOnMainThread(() =>
            {
                CreateEntry(listEntry);
            });
        }

        private void _dataSource_onObjectAddedAt(object sender, EventArgsObjectIndex<object> e)
        {
            AsyncThread.RunOnMainThread(() =>
            {
                CreateEntry(e.value);
                // A move from index -1 is synthesised so the equal-index check never skips it, and
                // the new view is placed at the item's position. Example: an item inserted at
                // index 2 gets a view as the last child, then SetSiblingIndex(2).
                DataSource_onObjectMoved(this, new EventArgsMovedObject<object>(e.value, -1, e.index));
                return;
            });
        }

        private void DataSource_onObjectMoved(object sender, EventArgsMovedObject<object> e)
        {
            // Items with no view are ignored. The sibling index is set straight to the list index,
            // so it lines up only when the container's children are exactly these views in list
            // order.
            if (e.previousIndex == e.nextIndex)
            {
                return;
            }
            if (objectToGameObject.ContainsKey(e.value))
            {
                objectToGameObject[e.value].transform.SetSiblingIndex(e.nextIndex);
            }
        }
    }
}

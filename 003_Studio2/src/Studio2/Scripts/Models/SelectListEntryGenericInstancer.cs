/*
 * Adds selection to a list of views whose entries are IEntrySelectable. Each created entry starts
 * deselected, and when it requests selection the request goes through SelectItem, which updates
 * the selection flags and raises onEntrySelected. In single-select mode, selecting one entry
 * clears the rest; in multiselect mode, selecting toggles the entry. Destroying a selected entry
 * raises onEntrySelected with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Events;
using Entities.Abstractions.Generics;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;
using ILogger = Serilog.ILogger;
using Serilog;
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Models
{
    public class SelectListEntryGenericInstancer<T> : EntryGenericInstancer<T> where T : class, IEntrySelectable
    {
        public event EventHandler<T> onEntrySelected;
        private System.Type type => typeof(T);
        
        [SerializeField]
        protected bool isMultiselectList;
        
        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<T>().WithUnityContext(this);
        }

        protected virtual void Start()
        {
            if (!typeof(IEntrySelectable).IsAssignableFrom(type))
            {
                _logger.Error($"Selected type T:{type} does not inheric IEntrySelectable.", transform);
                return;

            }
            // Checks the prefab's runtime type and only logs when that type lacks
            // IEntrySelectable.
            if (!typeof(IEntrySelectable).IsAssignableFrom(prefab.GetType()))
            {
                _logger.Error($"Selected prefab:{prefab.GetType()} does not inheric IEntrySelectable.", transform);
                return;
            }
        }

        protected override void OnEntryToBeCreated(T entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.SetSelected(false);
            entry.onSelectEntryObject += Entry_OnSelectEntry;
        }

        protected override void OnEntryToBeDestroyed(T entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onSelectEntryObject -= Entry_OnSelectEntry;

            // A null selection tells listeners that the selected entry is gone.
            if (entry.isSelected)
            {
                onEntrySelected?.Invoke(this, null);
            }
        }

        public void DeselectAll()
        {
            foreach (var entry in entries)
            {
                entry.SetSelected(false);
            }
        }

        public T GetSelectedItem()
        {
            // In multiselect mode this logs an error but still returns the first selected entry,
            // or null when none is selected.
            if (isMultiselectList)
            {
                _logger.Error(GetType().ToString().Split('.').Last() + " is in Multiselect mode but single device selection requested", transform);
            }
            foreach (var entry in entries)
            {
                if (entry.isSelected)
                {
                    return entry;
                }
            }
            return null;
        }
        public List<T> GetSelectedItems()
        {
            // Single-select mode yields at most one entry, the first selected one; multiselect
            // collects every selected entry. Both return an empty list when nothing is selected.
            if (!isMultiselectList)
            {
                foreach (var entry in entries)
                {
                    if (entry.isSelected)
                    {
                        return new List<T>() { entry };
                    }
                }
                return new List<T>();
            }
            else
            {
                List<T> returnList = new List<T>();
                foreach (var entry in entries)
                {
                    if (entry.isSelected)
                    {
                        returnList.Add(entry);
                    }
                }
                return returnList;
            }
        }
        /// <summary>
        /// Raises onEntrySelected with the entry even when a multiselect toggle has just deselected
        /// it.
        /// </summary>
        public void SelectItem(T entry)
        {
            SelectItemWithoutRaise(entry);
            RaiseOnEntrySelected(entry);
        }

        public void SelectItemWithoutRaise(T entry)
        {
            // Entries not in the list are logged and ignored, with no flag change.
            if (!entries.Contains(entry))
            {
                _logger.Error("Trying to select entry:" + entry?.displayName + " that doesn't exist in dropdown", transform);
                return;
            }

            if (!isMultiselectList)
            {
                foreach (var item in entries)
                {
                    item.SetSelected(item == entry);
                }
            }
            else
            {
                // Example: with entries A and B selected, selecting A again deselects A and leaves
                // B selected.
                entry.SetSelected(!entry.isSelected);
            }
            // Subclass hook that runs after the flags change and before SelectItem raises the
            // event.
            OnEntrySelected(entry);
        }

        protected virtual void OnEntrySelected(T entry) { }

        protected void RaiseOnEntrySelected(T entry)
        {
            onEntrySelected?.Invoke(this, entry);
        }

        private void Entry_OnSelectEntry(object sender, object e)
        {
            // A sender that is not a T becomes null, which SelectItemWithoutRaise rejects;
            // onEntrySelected is then raised with null.
            SelectItem(sender as T);
        }
    }
}

/*
 * Drives a sort-type dropdown and an ascending/descending toggle for a list whose SortingOption is
 * provided by the caller. Initialize must run before the dropdown is opened; otherwise the open
 * request throws. Each user change mutates the same SortingOption instance, raises
 * onSortingOptionChanged with it, and calls RaiseOnValueChanged so the label and arrow properties
 * refresh. Dropdown entries carry the enum description as the label and the enum name as the id,
 * which is parsed back when an entry is picked.
 */
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Abstractions.Generics;
using Entities.Extensions;
using Newtonsoft.Json;
using Serilog;
using StudioRuntimes.Managers;
using Assets.Studio2.Scripts.Models.Sources;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio2.Scripts.Views.DashboardView.UI
{
    public class SortingController : SerializedPropertyBase
    {
        public event EventHandler<SortingOption> onSortingOptionChanged;

        [SerializeField] private GenericDropdownField _sortingTypeDropdown;

        /// <summary>
        /// This is the caller's own instance from Initialize, changed in place, so the caller's
        /// reference sees every change.
        /// </summary>
        private SortingOption _selectedSortingOption;
        private List<SortingTypes> _availableSortingTypes;

        protected override void Awake()
        {
            base.Awake();
            _sortingTypeDropdown.onDropdownOpenRequest += _sortingTypeDropdown_onDropdownOpenRequest;
            _sortingTypeDropdown.onDropdownOptionSelected += _sortingTypeDropdown_onDropdownOptionSelected;
        }

        private void OnDestroy()
        {
            _sortingTypeDropdown.onDropdownOpenRequest -= _sortingTypeDropdown_onDropdownOpenRequest;
            _sortingTypeDropdown.onDropdownOptionSelected -= _sortingTypeDropdown_onDropdownOptionSelected;
        }

        /// <summary>
        /// The option list is rebuilt on every open from the types given to Initialize; the current
        /// type is passed as the preselected entry.
        /// </summary>
        private void _sortingTypeDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            if (_availableSortingTypes is null)
            {
                throw new NullReferenceException(nameof(_availableSortingTypes));
            }

            var dropdownOptions = new EventList<GenericDropdownOption>();
            foreach (var sortingType in _availableSortingTypes)
            {
                dropdownOptions.Add(GetDropdownOption(sortingType));
            }

            _sortingTypeDropdown.InitializeDropdown(dropdownOptions, GetDropdownOption(_selectedSortingOption.sortingType), "");
        }

        private void _sortingTypeDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption e)
        {
            // ObjectId holds the enum name set in GetDropdownOption, so Enum.Parse restores the
            // value. Picking the type that is already selected raises nothing.
            var selectedDropdownOption = (SortingTypes)Enum.Parse(typeof(SortingTypes), e.ObjectId);
            if(selectedDropdownOption == _selectedSortingOption.sortingType)
            {
                return;
            }

            _selectedSortingOption.SetSortingType(selectedDropdownOption);
            onSortingOptionChanged?.Invoke(this, _selectedSortingOption);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Call again whenever the list context changes; both values are replaced and views are
        /// told to refresh.
        /// </summary>
        public void Initialize(SortingOption selectedOption, List<SortingTypes> availableSortingTypes)
        {
            _selectedSortingOption = selectedOption;
            _availableSortingTypes = availableSortingTypes;
            RaiseOnValueChanged();

        }

        private GenericDropdownOption GetDropdownOption(SortingTypes type)
        {
            return new GenericDropdownOption(type.GetDescription(), type.ToString());
        }

        public string SelectedSortTypeText => _selectedSortingOption?.sortingType.GetDescription();
        /// <summary>
        /// Shows "↑" when no option is set or when the order is ascending, and "↓" only for
        /// descending.
        /// </summary>
        public string SelectedSortOrderText => _selectedSortingOption is null || !_selectedSortingOption.isDescending 
                                                ? "↑"
                                                : "↓";

        public void ToggleSortOrder()
        {
            _selectedSortingOption.ToggleSortingOrder();
            onSortingOptionChanged?.Invoke(this, _selectedSortingOption);
            RaiseOnValueChanged();
        }
    }

    /// <summary>
    /// Sort choice serialized with Newtonsoft.Json; the private setters carry JsonProperty so
    /// deserialization can fill them. Default: last-modified date, descending.
    /// </summary>
    public class SortingOption
    {
        [JsonProperty]
        public SortingTypes sortingType { get; private set; }
        [JsonProperty]
        public bool isDescending { get; private set; }

        /// <summary>
        /// Newtonsoft uses this constructor, and the parameter names match the property names so
        /// stored values bind to them.
        /// </summary>
        [JsonConstructor]
        public SortingOption(SortingTypes sortingType = SortingTypes.ByLastModifiedDate, bool isDescending = true)
        {
            this.sortingType = sortingType;
            this.isDescending = isDescending;
        }

        public void SetSortingType(SortingTypes sortingType)
        {
            this.sortingType = sortingType;
        }

        public void ToggleSortingOrder()
        {
            isDescending = !isDescending;
        }
    }    
}

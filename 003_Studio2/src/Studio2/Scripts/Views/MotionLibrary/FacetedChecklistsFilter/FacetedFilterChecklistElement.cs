/*
 * Shows search facets as checklists. A FacetedFilter pairs a facet key with its search parameters
 * and looks up a display label. A FacetedFilterCategoryViewEntry shows one facet and passes the
 * parameter list to its FacetedFiltersCategoryElementsManager, which creates one
 * FacetedFilterChecklistElement per parameter. A checkbox click flips that element's selection,
 * and the toggle request then travels up from the element to the manager, to the category entry,
 * and on to its subscribers. Selection state travels down through SetEnabledParameters, which
 * compares each parameter's name with a list of enabled names.
 */
using System;
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using JalvorixSession.models;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using UnityEngine;
namespace Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter
{
    public class FacetedFilter
    {
        /// <summary>
        /// Raw facet key, used as the entry's ViewName and as the key into filterNameToNiceName.
        /// </summary>
        public readonly string filterName;
        public readonly string filterDisplayName;

        public readonly EventList<IMotionLibrarySearchParameter> filterAttributes;

        public FacetedFilter(string filterName, EventList<IMotionLibrarySearchParameter> filterAttributes)
        {
            this.filterName = filterName;
            this.filterAttributes = filterAttributes;

            // For example, "is_looping" gives "Looping", while an unlisted key such as "foo" falls
            // back to the raw key itself.
            if (filterNameToNiceName.ContainsKey(this.filterName))
            {
                filterDisplayName = filterNameToNiceName[this.filterName];
            }
            else
            {
                filterDisplayName = filterName;
            }
        }

        /// <summary>
        /// Static field initializers run before any instance constructor, so the constructor can
        /// read this table even though it is declared below it.
        /// </summary>
        public static readonly Dictionary<string, string> filterNameToNiceName = new Dictionary<string, string>
        {
            { "categories", "Category" },
            { "sub_categories", "Sub-category" },
            { "price_category", "Price" },
            { "organization", "Publisher" },
            { "is_looping", "Looping" },
            { "actor_gender", "Gender" },
            { "emotions", "Emotion" },
            { "terrains", "Terrain" },
            { "basic_motions", "Basic Motion" }
        };
    }
    
    /// <summary>
    /// View entry for one facet, which owns the checklist manager for that facet's parameters and
    /// tracks whether the facet's panel is expanded.
    /// </summary>
    public class FacetedFilterCategoryViewEntry : DataViewEntryWithProperty<FacetedFilter>
    {
        #region Properties

        [Header("Component References")]
        [SerializeField] FacetedFiltersCategoryElementsManager elementsManager = default;

        protected override string ViewName => value.filterName;
        public string FilterName => value.filterDisplayName;

        /// <summary>
        /// Number of parameters in the facet as text, read from the list each time the property is
        /// evaluated.
        /// </summary>
        public string FacetItemsCount => value.filterAttributes.Count.ToString();

        public bool IsElementsPanelOpen { get; private set; }

        #endregion Properties

        #region Events

        public event EventHandler<FacetedFilterToggleRequestArgs> onFilterToggleRequested;
        public event EventHandler<FacetedFilterChecklistElement> onChecklistElementCreated;

        #endregion Events

        #region Methods

        /// <summary>
        /// Both handlers are subscribed before SetDataSource, so any checklist elements created
        /// while SetDataSource runs are still relayed through onChecklistElementCreated.
        /// </summary>
        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            elementsManager.onFilterToggleRequested += ElementsManager_OnFilterToggleRequested;
            elementsManager.onEntryCreated += ElementsManager_OnEntryCreated;
            elementsManager.SetDataSource(value.filterAttributes);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Removes exactly the two handlers that OnEntryStart added.
        /// </summary>
        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            elementsManager.onFilterToggleRequested -= ElementsManager_OnFilterToggleRequested;
            elementsManager.onEntryCreated -= ElementsManager_OnEntryCreated;
        }

        /// <summary>
        /// Only the sender changes to this entry; the args still name the clicked checklist element
        /// in filterViewElement.
        /// </summary>
        private void ElementsManager_OnFilterToggleRequested(object sender, FacetedFilterToggleRequestArgs facetedFilterToggleRequestArgs)
        {
            onFilterToggleRequested?.Invoke(this, facetedFilterToggleRequestArgs);
        }

        private void ElementsManager_OnEntryCreated(object sender, FacetedFilterChecklistElement createdChecklistElement)
        {
            onChecklistElementCreated?.Invoke(this, createdChecklistElement);
        }

        /// <summary>
        /// A null or empty list clears every checkbox. With collapseFacet set, the panel opens only
        /// when the list is non-null: ["x"] opens it, null closes it, and an empty list opens it
        /// with nothing checked.
        /// </summary>
        public void SetEnabledParameters(List<string> enabledParameters, bool collapseFacet)
        {
            elementsManager.SetParametersSelectedState(enabledParameters);
            
            if (collapseFacet)
            {
                SetElementsPanelOpenState(enabledParameters != null);
            }
        }

        public void ToggleElementsPanelOpenState()
        {
            SetElementsPanelOpenState(!IsElementsPanelOpen);
        }

        /// <summary>
        /// Raises a change even when the state is unchanged, so bound views refresh anyway.
        /// </summary>
        public void SetElementsPanelOpenState(bool state)
        {
            IsElementsPanelOpen = state;
            RaiseOnValueChanged();
        }
        #endregion Methods
    }

    /// <summary>
    /// One checkbox row for a single search parameter.
    /// </summary>
    public class FacetedFilterChecklistElement : DataViewEntryWithProperty<IMotionLibrarySearchParameter>
    {
        #region Properties

        protected override string ViewName => FilterName;

        public bool IsSelected { get; private set; }

        /// <summary>
        /// The label uses the display name, while SetParametersSelectedState matches on
        /// GetFilterParameterName.
        /// </summary>
        public string FilterName => value.GetFilterParameterDisplayName();

        #endregion Properties

        #region Events

        public event EventHandler<FacetedFilterToggleRequestArgs> onCheckboxClicked;

        #endregion Events

        #region Methods

        /// <summary>
        /// The flip happens before the event is raised, so the args carry the new state: clicking
        /// an unchecked box sends isEnabled true.
        /// </summary>
        public void ToggleFilter()
        {
            SetIsSelected(!IsSelected);

            onCheckboxClicked?.Invoke(this, new FacetedFilterToggleRequestArgs(this, value, IsSelected));
        }

        /// <summary>
        /// Raises no onCheckboxClicked, so selection set by code never produces toggle requests.
        /// </summary>
        public void SetIsSelected(bool isSelected)
        {
            IsSelected = isSelected;
            RaiseOnValueChanged();
        }

        #endregion Methods
    }

    /// <summary>
    /// Carries the clicked element, its parameter and the selection state after the click.
    /// </summary>
    public class FacetedFilterToggleRequestArgs : EventArgs
    {
        public readonly FacetedFilterChecklistElement filterViewElement;
        public readonly IMotionLibrarySearchParameter motionLibraryFacetParameter;
        public readonly bool isEnabled;

        public FacetedFilterToggleRequestArgs(FacetedFilterChecklistElement filterViewElement, IMotionLibrarySearchParameter facetParameter, bool isEnabled)
        {
            this.filterViewElement = filterViewElement;
            this.motionLibraryFacetParameter = facetParameter;
            this.isEnabled = isEnabled;
        }
    }

    /// <summary>
    /// Dynamically fills all the FacetedFilter Items at runtime from a given Data Source, filling the elements as required
    /// Meant to be added to the FacetedFilters container - does not manage the visibility of the container.
    /// </summary>
    public class FacetedFiltersCategoryElementsManager : EntryGenericInstancer<FacetedFilterChecklistElement>
    {
        #region Events

        public event EventHandler<FacetedFilterChecklistElement> onEntryCreated;
        public event EventHandler<FacetedFilterToggleRequestArgs> onFilterToggleRequested;

        #endregion Events

        #region Methods

        /// <summary>
        /// Each new element's click is routed to onFilterToggleRequested, and then the element
        /// itself is announced through onEntryCreated.
        /// </summary>
        protected override void OnEntryToBeCreated(FacetedFilterChecklistElement entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onCheckboxClicked += Entry_OnCheckboxClicked;
            onEntryCreated?.Invoke(this, entry);
        }

        protected override void OnEntryToBeDestroyed(FacetedFilterChecklistElement entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onCheckboxClicked -= Entry_OnCheckboxClicked;
        }

        private void Entry_OnCheckboxClicked(object sender, FacetedFilterToggleRequestArgs facetedFilterToggleRequestArgs)
        {
            onFilterToggleRequested?.Invoke(this, facetedFilterToggleRequestArgs);
        }

        /// <summary>
        /// Each element is selected when its parameter name is in the list and deselected
        /// otherwise. Duplicate names in the list change nothing.
        /// </summary>
        public void SetParametersSelectedState(List<string> enabledParameters)
        {
            if (enabledParameters == null || enabledParameters.Count == 0)
            {
                DeselectAllParameters();
                return;
            }
                
            foreach (var element in entries)
            {
                element.SetIsSelected(enabledParameters.Contains(element.value.GetFilterParameterName()));
            }
        }
        private void DeselectAllParameters()
        {
            foreach (var element in entries)
            {
                element.SetIsSelected(false);
            }    
        }
        #endregion Methods
    }
}

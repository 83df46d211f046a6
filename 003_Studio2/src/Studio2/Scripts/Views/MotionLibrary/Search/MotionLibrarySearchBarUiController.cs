/*
 * Keeps the current query text for a TMP input field and, on submit or on request, raises
 * onSearchRequested with that text and a force-clear-filters flag. Text set from code goes into
 * the field without notification and clears the searching flag. SetQuery updates only the stored
 * query.
 */
#nullable enable
using System;
using Studio2.Scripts.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.LibraryView.Search
{
    public class MotionLibrarySearchBarUiController : SerializedPropertyBase
    {
        [SerializeField] private TMP_InputField inputField;

        public event EventHandler<SearchBarEventArgs>? onSearchRequested;

        private string searchQuery = "";
        /// <summary>
        /// Stays in effect for every later request until changed through SetForceClearFilters.
        /// </summary>
        private bool forceClearFilters = false;
        public bool ShowClearTextButton => !IsSearching && !string.IsNullOrWhiteSpace(searchQuery);
        public bool IsSearching { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // The submitted text in the lambda parameter is unused. The search sends the stored
            // searchQuery, which SetQuery or SetSearchBarText keep current.
            inputField.onSubmit.AddListener(searchQuery => RequestSearch());
        }

        private void OnDestroy()
        {
            inputField.onSubmit.RemoveAllListeners();
        }

        public void ResetSearchText(bool invokeSearch = false)
        {
            SetSearchBarText("");
            if (invokeSearch)
                RequestSearch();
        }

        public void SetForceClearFilters(bool forceClearFilters)
        {
            this.forceClearFilters = forceClearFilters;
        }

        public void SetSearchBarText(string textToSet)
        {
            IsSearching = false;
            searchQuery = textToSet;
            // Updates the field without raising its change notifications, so the displayed text
            // matches the stored query without echoing back.
            inputField.SetTextWithoutNotify(textToSet);
            RaiseOnValueChanged();
        }

        public void SetQuery(string searchQuery)
        {
            this.searchQuery = searchQuery;
            RaiseOnValueChanged();
        }

        public void RequestSearch()
        {
            IsSearching = false;
            onSearchRequested?.Invoke(this, new SearchBarEventArgs(searchQuery, forceClearFilters));
            RaiseOnValueChanged();
        }
    }

    public class SearchBarEventArgs
    {
        public string searchQuery;
        public bool forceClearFilters;

        /// <summary>
        /// Equivalent to the two-argument constructor with forceClearFilters set to false.
        /// </summary>
        public SearchBarEventArgs(string searchQuery)
        {
            this.searchQuery = searchQuery;
            this.forceClearFilters = false;
        }
        
        public SearchBarEventArgs(string searchQuery, bool forceClearFilters)
        {
            this.searchQuery = searchQuery;
            this.forceClearFilters = forceClearFilters;
        }
    }
}

/*
 * Wires one library screen's search pieces together. Awake builds the search controller for the
 * serialized library type, hands the tag list to the suggested-tags view, and subscribes to tag
 * clicks, text searches and team-data loads; OnDestroy undoes each subscription. When team data
 * loads, the library is set up on the main thread: the suggested tags are refilled from the
 * "categories" facet and the results panel is initialised with the controller. Typed text and
 * clicked tags both go through Search, and a failed initialisation or search shows an error popup.
 */
using System;
using System.Linq;
using Entities.Abstractions.Generics;
using Jalvorix;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents;
using Studio2.Scripts.Views.LibraryView.Search;
using Studio2.Scripts.Views.MotionLibrary.SuggestedSearchTags;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView
{
    /// <summary>
    /// The Motion Library and Team Library screens: which view each shows, and the folder downloads go to. The library's
    /// screen owns its search: once the selected team's library is loaded, the results panel is set up with it and the
    /// catalogue's categories are offered as suggested search tags; typed text and a clicked tag are searched.
    /// </summary>
    public class LibraryUiManager : InjectableMonoBehaviour
    {
        public enum LibraryViews
        {
            MotionLibraryDashboard,
            SearchResults,
            FullScreenPreview
        }

        /// <summary>
        /// Downloads go into this folder under the platform's persistent data path.
        /// </summary>
        private const string DOWNLOAD_FOLDER_NAME = "Motion Library";
        private const string SUGGESTED_TAGS_FACET = "categories";

        [SerializeField] private LibraryType libraryType;
        [SerializeField] private MotionLibrarySuggestedSearchTagsManager suggestedSearchTags;
        [SerializeField] private LibraryUISearchResultsManager searchResultsManager;

        [StudioInject(StudioInjectionKey.IMotionLibraryManager)]
        private readonly IMotionLibraryManager _motionLibraryManager;

        /// <summary>
        /// This is the data source handed to the suggested-tags view in Awake; InitializeLibrary
        /// empties and refills it on each team-data load.
        /// </summary>
        private readonly EventList<string> _suggestedTags = new EventList<string>();
        private MotionLibrarySearchController _searchController;

        public static string DownloadFolderPath => CrossPlatform.PathPersistentData(DOWNLOAD_FOLDER_NAME);

        protected override void Awake()
        {
            base.Awake();
            // The controller keeps this manager and library type for every later search on this
            // screen.
            _searchController = new MotionLibrarySearchController(_motionLibraryManager, libraryType);
            suggestedSearchTags.SetDataSource(_suggestedTags);
            suggestedSearchTags.onTagButtonClicked += SuggestedSearchTags_onTagButtonClicked;
            searchResultsManager.onTextSearchRequested += SearchResultsManager_onTextSearchRequested;
            StudioRuntimeUnity.onTeamDataLoaded += StudioRuntimeUnity_onTeamDataLoaded;
        }

        private void OnDestroy()
        {
            suggestedSearchTags.onTagButtonClicked -= SuggestedSearchTags_onTagButtonClicked;
            searchResultsManager.onTextSearchRequested -= SearchResultsManager_onTextSearchRequested;
            StudioRuntimeUnity.onTeamDataLoaded -= StudioRuntimeUnity_onTeamDataLoaded;
        }

        public static void OpenDownloadFolderPath()
        {
            // Creating the folder first lets it open even before any download has made it.
            CrossPlatform.CreateFolderIfNotExist(DownloadFolderPath);
            CrossPlatform.OpenFolder(DownloadFolderPath);
        }

        public static DashboardPanelsEnum LibraryTypeToDashboardPanel(LibraryType libraryType)
        {
            // Only the two library types map to a dashboard panel; any other value throws.
            return libraryType switch
            {
                LibraryType.MotionLibrary => DashboardPanelsEnum.MotionLibrary,
                LibraryType.TeamLibrary => DashboardPanelsEnum.TeamLibrary,
                _ => throw new ArgumentOutOfRangeException(nameof(libraryType), libraryType, null)
            };
        }

        private void StudioRuntimeUnity_onTeamDataLoaded(object sender, EventArgs e)
        {
            // InitializeLibrary touches UI objects, so it is queued onto the main thread rather
            // than run inside the event handler.
            AsyncThread.RunOnMainThread(InitializeLibrary);
        }

        private async void InitializeLibrary()
        {
            // Clearing first makes a later team load replace the tags rather than add to them. If
            // the facet is absent, the list stays empty.
            _suggestedTags.Clear();
            if (_motionLibraryManager.GetSearchFacets().TryGetValue(SUGGESTED_TAGS_FACET, out var categories))
            {
                _suggestedTags.AddRange(categories.Select(category => category.GetFilterParameterName()));
            }
            // An async void method gives callers nothing to await, so a failure has to be caught
            // here and shown as an error popup.
            try
            {
                await searchResultsManager.Initialize(libraryType, _searchController);
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_SEARCH_FAILED, exception);
            }
        }

        private void SearchResultsManager_onTextSearchRequested(object sender, SearchBarEventArgs args)
        {
            Search(args.searchQuery);
        }

        private void SuggestedSearchTags_onTagButtonClicked(object sender, string tag)
        {
            Search(tag);
        }

        private async void Search(string query)
        {
            if (libraryType == LibraryType.MotionLibrary)
            {
                // Only the Motion Library switches to the results view; the Team Library screen
                // stays as it is.
                StudioUIManager.uiContextManager.SetMotionLibraryScreen(LibraryViews.SearchResults);
            }
            try
            {
                await _searchController.SearchForText(query);
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_SEARCH_FAILED, exception);
            }
        }
    }
}

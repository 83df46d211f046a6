/*
 * Drives the clip export panel: it exposes the export options stored in player prefs as read-only
 * properties and toggle or setter methods for the bound UI, fills each settings dropdown when it
 * opens and writes the chosen value back, and runs the export itself. Every option change goes
 * through SaveAndRaise, which keeps the export folder usable, saves player prefs and raises the
 * value-changed notification that the UI re-reads. Export builds one IExportOptions per clip, or
 * per motion when separate files are on, from the selected clips or the isolated clip. A feature
 * flag then chooses between scheduling each entry on its own with its own metric, or running them
 * as one batch whose callbacks count down a shared task counter. When that counter reaches zero
 * the batch result is reported on the main thread, and the exporting and finished flags switch the
 * view until ReturnToExportWindow or a scene load resets it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Studio2.Scripts.Managers;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.UserRatingView;
using Jalvorix;
using Jalvorix.Configuration;
using Jalvorix.Smartsuit.Studio;
using GarmeDor.models.ValueObjects;
using UnityEngine;
using Entities.Exporters;
using Entities.Exporters.FBX;
using Entities.Exporters.FBX.Enumerables;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Persistence.Notifications;
using Entities.Extensions;
using Entities.Helper;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper.IO;
using EntitiesExporters.Exporters;
using EntitiesExporters.FbxSdkWrapper;
using EntitiesExporters.Helper;
using StudioRuntimes;
using StudioRuntimes.Export;
using StudioRuntimes.Exceptions;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Studio2.Scripts.Views.ExporterView.UI
{
    /// <summary>
    /// Every state change in this class ends with RaiseOnValueChanged, inherited through
    /// SerializedPropertyBase, so the bound view reads the properties again after each change.
    /// </summary>
    public class ExportPanel : SerializedPropertyBase
    {
        /// <summary>
        /// Shown in place of a skeleton option's own tooltip when the team has override access but
        /// the selected preset does not allow customizing, so the user is told how to unlock the
        /// field.
        /// </summary>
        private const string DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET = "Use the Custom preset to modify this value";

        /// <summary>
        /// Each dropdown field below is wired in Awake to two handlers: an open request that
        /// rebuilds its option list from the current options, and a selection that maps the chosen
        /// option name back to an enum value and saves it.
        /// </summary>
        [SerializeField]
        private GenericDropdownField exportFormatDropdownField;

        [SerializeField]
        private GenericDropdownField skeletonPresetDropdownField;

        [SerializeField]
        private GenericDropdownField skeletonTargetDropdownField;

        [SerializeField]
        private GenericDropdownField skeletonNamingDropdownField;

        [SerializeField]
        private GenericDropdownField skeletonReferencePoseDropdownField;

        [SerializeField]
        private GenericDropdownField skeletonRestPoseDropdownField;

        [SerializeField]
        private GenericDropdownField FbxFormatDropdownField;

        [SerializeField]
        private GenericDropdownField fbxFileVersionDropdownField;

        [SerializeField]
        private GenericDropdownField fpsDropdownField;

        [SerializeField]
        private GenericDropdownField _rootNodeNamingDropdownField;

        /// <summary>
        /// Receives the shared export list as its data source in Awake, so it shows the same clips
        /// that GetExportOptionsList reads.
        /// </summary>
        [SerializeField]
        private ExportClipsManager exportClipsManager;

        /// <summary>
        /// Its items are added on every open, listing one entry per built-in preset.
        /// </summary>
        [SerializeField]
        LeftClickContextMenu _exportOptionsContextMenu;

        /// <summary>
        /// One metric for the whole batch in the older flow; created in OldExportFlow and finished
        /// as failed or succeeded in ExportProcessCompleted.
        /// </summary>
        private ExportClipMetric _exportClipMetric;

        /// <summary>
        /// Counts down the tasks still outstanding in the current batch; each completed, cancelled
        /// or failed callback decrements it with Interlocked, and whichever decrement reaches zero
        /// triggers ExportProcessCompleted.
        /// </summary>
        private int _taskCounter;
        private int _totalTaskCount;
        /// <summary>
        /// Number of failures so far; the value before each increment also serves as the slot index
        /// in _failedTaskExceptions, so the first failure uses slot 0, the second slot 1.
        /// </summary>
        private int _failedTaskCounter;
        /// <summary>
        /// Sized to the number of tasks in the batch, which bounds the slot index as long as each
        /// task fails at most once.
        /// </summary>
        private Exception[] _failedTaskExceptions;
        /// <summary>
        /// Only this last failure decides the error code, the popup and the failed metric in
        /// ExportProcessCompleted.
        /// </summary>
        private Exception _latestFailedTaskException;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        private ILogger _logger;

        /// <summary>
        /// Assigned once on the first older-flow export and then reused, so the same delegate
        /// instances are passed to every scheduled task of every batch.
        /// </summary>
        private Action cachedOnExportCompleted;
        private Action cachedOnExportCancelled;
        private Action<Exception> cachedOnExportFailed;

        /// <summary>
        /// Read from player prefs on every access rather than kept in a field, because applying a
        /// preset from the context menu replaces the whole options object and later reads must see
        /// the new one.
        /// </summary>
        private IExportOptions _exportOptions
        {
            get => StudioRuntimeUnity.playerPrefs.exportOptions;
        }

        /// <summary>
        /// The list lives on the ScenePresenter singleton, so additions and removals made elsewhere
        /// reach this panel through the onItemAdded and onItemRemoved subscriptions.
        /// </summary>
        private EventList<UIClip> _exportList => ScenePresenter.instance.ClipsToExport;

        /// <summary>
        /// Starts true; SetExporting(true) hides the main window and only ResetExportWindow shows
        /// it again.
        /// </summary>
        public bool MainExportWindowVisible { get; private set; } = true;

        public bool AccessExportAdvancedFileFormats { get; private set; }
        public bool AccessExportSkeletonPresetOverrides { get; private set; }
        public bool AccessExportAdvancedOptions { get; private set; }

        /// <summary>
        /// IsExporting, ExportFinishedSuccess and ExportFinishedError are set only by SetExporting
        /// and cleared together by ResetExportWindow; at most one finished flag is set between
        /// resets.
        /// </summary>
        public bool IsExporting { get; private set; }
        public bool ExportFinishedSuccess { get; private set; }
        public bool ExportFinishedError { get; private set; }

        public bool IsInClipIsolationMode => StudioUIManager.uiContextManager.IsInClipIsolationMode.Value;

        public bool IsExportOptionsContextMenuOpen => _exportOptionsContextMenu.IsOpen;

        /// <summary>
        /// Isolation mode exports just the active clip, so the label switches to the singular form.
        /// </summary>
        public string ExportButtonText => IsInClipIsolationMode
            ? "Export clip"
            : "Export selected clips";

        private IStudioScene activeScene => _sceneManager.GetActiveIStudioScene();

        public string ExportPath => _exportOptions.ExportDirectory;
        public string ExportingStatusText { get; private set; }

        /// <summary>
        /// Fed by the aggregated progress reporter in OldExportFlow; the cross-scene flow leaves it
        /// untouched.
        /// </summary>
        public float ExportProgress { get; private set; }

        public bool ExportListIsEmpty => _exportList.Count == 0;

        /// <summary>
        /// In isolation mode the export list is ignored and the active clip is used, so an empty
        /// list does not block the button there.
        /// </summary>
        public bool CanExport => !ExportListIsEmpty || IsInClipIsolationMode;

        public string ExportListCount => _exportList.Count.ToString();

        #region Export options: File format

        public string ExportFormat => _exportOptions.Format.ToString();

        public string FpsPlaceholderText { get; private set; } = "...";

        public bool IsFileFormatOptionsExpanded { get; private set; }

        /// <summary>
        /// Visibility of the file-format sections is decided by the options object itself, so it
        /// follows the current format without extra state here.
        /// </summary>
        public bool HasFileFormatOptions => _exportOptions.CanChooseIncludedData();

        public bool ShowFileFormatOptions => HasFileFormatOptions && IsFileFormatOptionsExpanded;

        public bool ShowFbxOptions => _exportOptions.CanChooseFbxOptions();

        public bool CanToggleEmbedTextures => _exportOptions.CanChooseEmbedTextures();

        public bool CanToggleExtractRootMotion => _exportOptions.CanChooseExtractRootMotion();

        public bool CanToggleExportSeparateFiles => _exportOptions.CanChooseExportSeparateFile();

        /// <summary>
        /// True as soon as any option differs from its default, which enables the reset action.
        /// </summary>
        public bool CanResetOptionsToDefault => !_exportOptions.AreDefaultOptions();

        #endregion

        #region Export option: Skeleton presets

        public bool IsSkeletonOptionsExpanded { get; private set; }

        /// <summary>
        /// The info box appears either to advertise the locked overrides or, with access, to warn
        /// that the Newton skeleton will be retargeted.
        /// </summary>
        public bool ShowSkeletonPresetsInfoBox => !AccessExportSkeletonPresetOverrides
                                                || ShowSkeletonOverrideWarning;

        /// <summary>
        /// For example, with override access and a preset that cannot be customized this is true,
        /// and the four skeleton tooltips below fall back to DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET.
        /// </summary>
        public bool ShowSelectCustomPresetTooltip => AccessExportSkeletonPresetOverrides
                                                  && !ExportOptionsHelper.CanCustomizeSkeletonOptions(_exportOptions);

        public bool ShowSkeletonOverrideWarning => ExportOptionsHelper.WillRetargetNewtonSkeleton(_exportOptions);

        /// <summary>
        /// Both conditions must hold: the entitlement and a preset that allows customizing;
        /// otherwise the skeleton target, naming and pose fields stay disabled.
        /// </summary>
        public bool IsSkeletonPresetOptionsEnabled => AccessExportSkeletonPresetOverrides
                                                   && ExportOptionsHelper.CanCustomizeSkeletonOptions(_exportOptions);

        /// <summary>
        /// Name lookup for the stored enum; the same name is what the preset dropdown marks as
        /// selected and what the selection handler maps back.
        /// </summary>
        public string SelectedPresetName => ExportOptionsPresetEnumerable
                                           .GetExportPresetInfo(_exportOptions.SkeletonPreset).Name;

        public string SelectedPresetTooltip => ExportOptionsPresetEnumerable
                                              .GetExportPresetInfo(_exportOptions.SkeletonPreset).Tooltip;

        public string SelectedSkeletonTarget => ExportSkeletonTargetEnumerable
                                               .GetExportPresetInfo(_exportOptions.SkeletonTarget).Name;

        public string SelectedSkeletonTargetTooltip => ShowSelectCustomPresetTooltip
            ? DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET
            : ExportSkeletonTargetEnumerable.GetExportPresetInfo(_exportOptions.SkeletonTarget).Tooltip;

        public string SelectedSkeletonNamingSet => ExportSkeletonNamingSetEnumerable
                                                  .GetExportPresetInfo(_exportOptions.NamingSet).Name;

        public string SelectedSkeletonNamingSetTooltip => ShowSelectCustomPresetTooltip
            ? DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET
            : ExportSkeletonNamingSetEnumerable.GetExportPresetInfo(_exportOptions.NamingSet).Tooltip;

        public string SelectedSkeletonReferencePose => ExportSkeletonPoseEnumerable
                                                      .GetExportPresetInfo(_exportOptions.ReferencePose).Name;

        public string SelectedSkeletonReferencePoseTooltip => ShowSelectCustomPresetTooltip
            ? DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET
            : ExportSkeletonPoseEnumerable.GetExportPresetInfo(_exportOptions.ReferencePose).Tooltip;

        public string SelectedSkeletonRestPose => ExportSkeletonPoseEnumerable
                                                 .GetExportPresetInfo(_exportOptions.RestPose).Name;

        public string SelectedSkeletonRestPoseTooltip => ShowSelectCustomPresetTooltip
            ? DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET
            : ExportSkeletonPoseEnumerable.GetExportPresetInfo(_exportOptions.RestPose).Tooltip;

        /// <summary>
        /// The four include flags below are flipped by the matching Toggle methods and saved
        /// immediately.
        /// </summary>
        public bool HasBodySkeleton => _exportOptions.ExportBodySkeleton;
        public bool HasTrackers => _exportOptions.ExportTrackers;
        public bool HasFace => _exportOptions.ExportFace;
        public bool HasBodyMesh => _exportOptions.ExportMesh;
        #endregion

        public string FbxFileFormat => _exportOptions.FbxFileFormat.ToString();

        public string FbxFileVersion => _exportOptions.FbxFileVersion.ToString();

        public string Fps => _exportOptions.Framerate.ToString();
        public bool EmbedTextures => _exportOptions.EmbedTextures;

        #region Export options: Advanced Settings

        public bool IsMoreSettingsExpanded { get; private set; }

        public bool ExportAtTimeZero => _exportOptions.StartAnimationAtTimeZero;

        public bool ExportInbetweenShapes => _exportOptions.ExportInbetweenShapes;

        public bool UseConstantKeyReducer => _exportOptions.UseConstKeyReducer;

        public bool ExportReferencePose => _exportOptions.ExportReferencePose;

        public bool ExtractRootMotion => _exportOptions.ExtractRootMotion;

        /// <summary>
        /// Mesh-only advanced settings are shown only when the helper says the current options will
        /// export a mesh.
        /// </summary>
        public bool ShowAdvancedMeshOptions => ExportOptionsHelper.WillExportMesh(_exportOptions);

        public bool ExportMeshAsSceneRoot => _exportOptions.AlwaysExportMeshAsSceneRoot;

        public bool ShowRootNodeNamingOverride => ExportOptionsHelper.CanSetCustomRootNodeName(_exportOptions);

        public bool ExportAsSeparateFiles => _exportOptions.ExportAsSeparateFiles;
        public bool OverrideExistingFiles => _exportOptions.OverrideExistingFiles;

        public bool IsClipsExpanded { get; private set; } = true;

        #endregion


        #region Export option: Root Naming

        /// <summary>
        /// Display name taken from the enum's export-option attribute;
        /// RootNodeNamingDropdownField_onDropdownOptionSelected converts this same name back and
        /// throws if it does not match.
        /// </summary>
        public string RootNodeNaming => ExportOptionAttributeHelper.GetExportOptionInfo(_exportOptions.RootNodeNaming)
            .Name;

        #endregion

        #region Unity Lifecycle

        /// <summary>
        /// Wires every event this panel listens to and loads persisted state; OnDestroy removes
        /// exactly the same handlers, so any subscription added here needs its counterpart there.
        /// </summary>
        protected override void Awake()
        {
            // The base Awake runs first so the inherited setup is in place before any handler can
            // raise a value change.
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ExportPanel>().WithUnityContext(this);

            // The manager gets the list before the panel subscribes to it, so both observe the
            // same collection.
            exportClipsManager.SetDataSource(_exportList);
            _exportList.onItemAdded += ExportList_onItemAdded;
            _exportList.onItemRemoved += ExportList_onItemRemoved;

            exportFormatDropdownField.onDropdownOpenRequest += ExportFormatDropdownField_onDropdownOpenRequest;
            exportFormatDropdownField.onDropdownOptionSelected += ExportFormatDropdownField_onDropdownOptionSelected;

            skeletonPresetDropdownField.onDropdownOpenRequest += SkeletonPresetDropdownField_onDropdownOpenRequest;
            skeletonPresetDropdownField.onDropdownOptionSelected +=
                SkeletonPresetDropdownField_onDropdownOptionSelected;

            skeletonTargetDropdownField.onDropdownOpenRequest += SkeletonTargetDropdownField_onDropdownOpenRequest;
            skeletonTargetDropdownField.onDropdownOptionSelected +=
                SkeletonTargetDropdownField_onDropdownOptionSelected;

            skeletonNamingDropdownField.onDropdownOpenRequest += SkeletonNamingDropdownField_onDropdownOpenRequest;
            skeletonNamingDropdownField.onDropdownOptionSelected +=
                SkeletonNamingDropdownField_onDropdownOptionSelected;

            skeletonReferencePoseDropdownField.onDropdownOpenRequest +=
                SkeletonReferencePoseDropdownField_onDropdownOpenRequest;
            skeletonReferencePoseDropdownField.onDropdownOptionSelected +=
                SkeletonReferencePoseDropdownField_onDropdownOptionSelected;

            skeletonRestPoseDropdownField.onDropdownOpenRequest += SkeletonRestPoseDropdownField_onDropdownOpenRequest;
            skeletonRestPoseDropdownField.onDropdownOptionSelected +=
                SkeletonRestPoseDropdownField_onDropdownOptionSelected;

            FbxFormatDropdownField.onDropdownOpenRequest += FbxFormatDropdownField_onDropdownOpenRequest;
            FbxFormatDropdownField.onDropdownOptionSelected += FbxFormatDropdownField_onDropdownOptionSelected;

            fbxFileVersionDropdownField.onDropdownOpenRequest += FbxFileVersionDropdownField_onDropdownOpenRequest;
            fbxFileVersionDropdownField.onDropdownOptionSelected +=
                FbxFileVersionDropdownField_onDropdownOptionSelected;

            fpsDropdownField.onDropdownOpenRequest += FpsDropdownField_onDropdownOpenRequest;
            fpsDropdownField.onDropdownOptionSelected += FpsDropdownField_onDropdownOptionSelected;

            _rootNodeNamingDropdownField.onDropdownOpenRequest += RootNodeNamingDropdownField_onDropdownOpenRequest;
            _rootNodeNamingDropdownField.onDropdownOptionSelected +=
                RootNodeNamingDropdownField_onDropdownOptionSelected;

            _exportOptionsContextMenu.onContextMenuOpen += ExportOptionsContextMenu_onContextMenuOpen;
            _exportOptionsContextMenu.onContextMenuClosed += ExportOptionsContextMenu_onContextMenuClosed;

            // Isolation mode changes the label, CanExport and which clips are exported, so the
            // panel refreshes when it flips.
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;

            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            // Applies the current team's entitlements immediately, since the change event only
            // fires for later switches.
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());

            // Collapsible section states are restored from player prefs so the panel reopens with
            // the sections as the user left them.
            IsMoreSettingsExpanded =
                StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(
                    CollapsibleSections.EXPORT_ADVANCED_SETTINGS);

            IsFileFormatOptionsExpanded =
                StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(CollapsibleSections
                   .EXPORT_FILE_FORMAT_OPTIONS);

            IsSkeletonOptionsExpanded =
                StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(CollapsibleSections
                   .EXPORT_SKELETON_PRESET_OPTIONS);

            // Runs last because it may save prefs and raise a value change, which should happen
            // only after everything above is wired and loaded.
            SetDefaultExportFolderIfInvalid();
        }

        /// <summary>
        /// Unsubscribes every handler attached in Awake so the singleton list, the scene and
        /// commercial managers and the UI context stop calling into a destroyed panel.
        /// </summary>
        private void OnDestroy()
        {
            _exportList.onItemAdded -= ExportList_onItemAdded;
            _exportList.onItemRemoved -= ExportList_onItemRemoved;

            exportFormatDropdownField.onDropdownOpenRequest -= ExportFormatDropdownField_onDropdownOpenRequest;
            exportFormatDropdownField.onDropdownOptionSelected -= ExportFormatDropdownField_onDropdownOptionSelected;

            skeletonPresetDropdownField.onDropdownOpenRequest -= SkeletonPresetDropdownField_onDropdownOpenRequest;
            skeletonPresetDropdownField.onDropdownOptionSelected -=
                SkeletonPresetDropdownField_onDropdownOptionSelected;

            skeletonTargetDropdownField.onDropdownOpenRequest -= SkeletonTargetDropdownField_onDropdownOpenRequest;
            skeletonTargetDropdownField.onDropdownOptionSelected -=
                SkeletonTargetDropdownField_onDropdownOptionSelected;

            skeletonNamingDropdownField.onDropdownOpenRequest -= SkeletonNamingDropdownField_onDropdownOpenRequest;
            skeletonNamingDropdownField.onDropdownOptionSelected -=
                SkeletonNamingDropdownField_onDropdownOptionSelected;

            skeletonReferencePoseDropdownField.onDropdownOpenRequest -=
                SkeletonReferencePoseDropdownField_onDropdownOpenRequest;
            skeletonReferencePoseDropdownField.onDropdownOptionSelected -=
                SkeletonReferencePoseDropdownField_onDropdownOptionSelected;

            skeletonRestPoseDropdownField.onDropdownOpenRequest -= SkeletonRestPoseDropdownField_onDropdownOpenRequest;
            skeletonRestPoseDropdownField.onDropdownOptionSelected -=
                SkeletonRestPoseDropdownField_onDropdownOptionSelected;

            FbxFormatDropdownField.onDropdownOpenRequest -= FbxFormatDropdownField_onDropdownOpenRequest;
            FbxFormatDropdownField.onDropdownOptionSelected -= FbxFormatDropdownField_onDropdownOptionSelected;

            fbxFileVersionDropdownField.onDropdownOpenRequest -= FbxFileVersionDropdownField_onDropdownOpenRequest;
            fbxFileVersionDropdownField.onDropdownOptionSelected -=
                FbxFileVersionDropdownField_onDropdownOptionSelected;

            fpsDropdownField.onDropdownOpenRequest -= FpsDropdownField_onDropdownOpenRequest;
            fpsDropdownField.onDropdownOptionSelected -= FpsDropdownField_onDropdownOptionSelected;

            _rootNodeNamingDropdownField.onDropdownOpenRequest -= RootNodeNamingDropdownField_onDropdownOpenRequest;
            _rootNodeNamingDropdownField.onDropdownOptionSelected -=
                RootNodeNamingDropdownField_onDropdownOptionSelected;

            _exportOptionsContextMenu.onContextMenuOpen -= ExportOptionsContextMenu_onContextMenuOpen;
            _exportOptionsContextMenu.onContextMenuClosed -= ExportOptionsContextMenu_onContextMenuClosed;

            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -=
                IsInClipIsolationMode_onValueChanged;
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;

            _commercialManager.onSelectedTeamEntitlementsChanged -=
                CommercialManager_onSelectedTeamEntitlementsChanged;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A newly loaded scene returns the panel from any exporting or finished view to the main
        /// settings window.
        /// </summary>
        private void SceneManager_onSceneLoaded(object sender, IStudioScene e)
        {
            ResetExportWindow();
            RaiseOnValueChanged();
        }

        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender,
            IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }

        /// <summary>
        /// Adding or removing a clip changes ExportListCount, ExportListIsEmpty and CanExport, so
        /// the view is told to re-read them.
        /// </summary>
        private void ExportList_onItemRemoved(object sender, UIClip e)
        {
            RaiseOnValueChanged();
        }

        private void ExportList_onItemAdded(object sender, UIClip e)
        {
            RaiseOnValueChanged();
        }

        #endregion

        #region Dropdown methods

        /// <summary>
        /// The format list is rebuilt on every open so it reflects current entitlements and feature
        /// visibility.
        /// </summary>
        private void ExportFormatDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var exportFormats = new EventList<GenericDropdownOption>();

            foreach (var formatOption in new ExportOptionsEnumerable(typeof(ExportFormats)))
            {
                // glTF is skipped entirely while its hide-feature flag reports it as not visible,
                // rather than shown as locked.
                if (formatOption.Name == ExportFormats.Gltf.ToString()
                    && !(bool)HideFeaturesManager.GltfExport.isVisible)
                    continue;

                // The third argument flags advanced formats when the team lacks advanced file
                // format access; the selection handler then opens the paywall for such an option
                // instead of applying it.
                exportFormats.Add(new GenericDropdownOption(formatOption.Name, null,
                    !AccessExportAdvancedFileFormats && formatOption.IsAdvanced, null));
            }

            // Passing the current format name lets the dropdown mark the active entry.
            exportFormatDropdownField.InitializeDropdown(exportFormats, ExportFormat);
        }

        private void SkeletonPresetDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            // Presets are listed for the current format only, so changing the format changes what
            // this dropdown offers; advanced presets are flagged when override access is missing.
            var skeletonOptions = new EventList<GenericDropdownOption>(
                new ExportOptionsPresetEnumerable(_exportOptions.Format)
                   .Select(x => new GenericDropdownOption(x.Name, null,
                        !AccessExportSkeletonPresetOverrides && x.IsAdvanced, null)));

            skeletonPresetDropdownField.InitializeDropdown(skeletonOptions,
                SelectedPresetName);
        }

        private void SkeletonTargetDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            // No lock flag here: access to target, naming and poses is controlled by
            // IsSkeletonPresetOptionsEnabled instead.
            var skeletonTargetOptions =
                new EventList<GenericDropdownOption>(
                    new ExportSkeletonTargetEnumerable(_exportOptions.Format)
                       .Select(x => new GenericDropdownOption(x.Name)));

            skeletonTargetDropdownField.InitializeDropdown(skeletonTargetOptions,
                SelectedSkeletonTarget);
        }

        private void SkeletonNamingDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var skeletonNaming
                = new EventList<GenericDropdownOption>(
                    new ExportSkeletonNamingSetEnumerable(_exportOptions.Format)
                       .Select(x => new GenericDropdownOption(x.Name)));

            skeletonNamingDropdownField.InitializeDropdown(skeletonNaming,
                SelectedSkeletonNamingSet);
        }

        /// <summary>
        /// Reference and rest pose share one enumerable, so both dropdowns always offer the same
        /// pose names for a format.
        /// </summary>
        private void SkeletonReferencePoseDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var poseOptions =
                new EventList<GenericDropdownOption>(
                    new ExportSkeletonPoseEnumerable(_exportOptions.Format)
                       .Select(x => new GenericDropdownOption(x.Name)));

            skeletonReferencePoseDropdownField.InitializeDropdown(poseOptions,
                SelectedSkeletonReferencePose);
        }

        private void SkeletonRestPoseDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var poseOptions =
                new EventList<GenericDropdownOption>(
                    new ExportSkeletonPoseEnumerable(_exportOptions.Format)
                       .Select(x => new GenericDropdownOption(x.Name)));

            skeletonRestPoseDropdownField.InitializeDropdown(poseOptions,
                SelectedSkeletonRestPose);
        }

        /// <summary>
        /// Options use the enum's ToString, which GetFbxFormat parses back when one is picked.
        /// </summary>
        private void FbxFormatDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var fbxFormats = new EventList<GenericDropdownOption>(
                new FbxFormatEnumerable().Select(x => new GenericDropdownOption(x.ToString()))
            );

            FbxFormatDropdownField.InitializeDropdown(fbxFormats, FbxFileFormat);
        }

        private void FbxFileVersionDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var fbxFormat
                = new EventList<GenericDropdownOption>(
                    new FbxFileVersionEnumerable().Select(x => new GenericDropdownOption(x.ToString())));

            fbxFileVersionDropdownField.InitializeDropdown(fbxFormat, FbxFileVersion);
        }

        private void FpsDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            // Frame rates are never locked; the fourth argument is the " fps" text shown with each
            // value, and the chosen name is parsed as a number by SetFramerateValue.
            var fpsOptions =
                new EventList<GenericDropdownOption>(new ExportOptionsFpsEnumerable()
                   .Select(x => new GenericDropdownOption(x.Name, null, false, " fps")));

            fpsDropdownField.InitializeDropdown(fpsOptions, Fps);
        }

        private void RootNodeNamingDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            // Advanced root-naming choices are flagged when the team lacks advanced options
            // access.
            var rootNodeRenamingOptions
                = new EventList<GenericDropdownOption>(
                    new ExportOptionsEnumerable(typeof(ExportRootNodeNaming))
                       .Select(x => new GenericDropdownOption(x.Name, null,
                            !AccessExportAdvancedOptions && x.IsAdvanced, null)));

            _rootNodeNamingDropdownField.InitializeDropdown(rootNodeRenamingOptions, RootNodeNaming);
        }

        #endregion

        #region Dropdown on options selected callbacks

        /// <summary>
        /// A locked choice is never applied: the paywall opens with a source tag naming this
        /// dropdown and the stored format stays as it was.
        /// </summary>
        public void ExportFormatDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption exportFormat)
        {
            if (exportFormat.IsLocked)
            {
                FloatingPanel
                   .Get<GenericPaywallFloatingPanel>(FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL)
                   .SetPaywallTypeAndOpen(GenericPaywallTypes.EXPORT_FILE_FORMATS, "export_file_format_dropdown");

                return;
            }

            // The display name is mapped back to the format enum before saving.
            _exportOptions.Format = FBXExporterHelper
               .GetExportFormat(exportFormat.Name);

            SaveAndRaise();
        }

        public void SkeletonPresetDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption skeletonPreset)
        {
            if (skeletonPreset.IsLocked)
            {
                FloatingPanel
                   .Get<GenericPaywallFloatingPanel>(FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL)
                   .SetPaywallTypeAndOpen(GenericPaywallTypes.EXPORT_SKELETON_OVERRIDES, "export_skeleton_preset_dropdown");

                return;
            }

            // Reached only for unlocked presets; a locked preset opens the skeleton-overrides
            // paywall above instead.
            _exportOptions.SkeletonPreset = ExportOptionsPresetEnumerable.GetExportPreset(skeletonPreset.Name);

            SaveAndRaise();
        }

        private void SkeletonTargetDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption skeletonTarget)
        {
            _exportOptions.SkeletonTarget = ExportSkeletonTargetEnumerable.GetExportPreset(skeletonTarget.Name);

            SaveAndRaise();
        }

        private void SkeletonNamingDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption skeletonNaming)
        {
            _exportOptions.NamingSet = ExportSkeletonNamingSetEnumerable.GetExportPreset(skeletonNaming.Name);

            SaveAndRaise();
        }

        private void SkeletonReferencePoseDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption referencePose)
        {
            _exportOptions.ReferencePose = ExportSkeletonPoseEnumerable.GetExportPreset(referencePose.Name);

            SaveAndRaise();
        }

        private void SkeletonRestPoseDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption restPose)
        {
            _exportOptions.RestPose = ExportSkeletonPoseEnumerable.GetExportPreset(restPose.Name);

            SaveAndRaise();
        }

        private void FbxFormatDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption fbxFormat)
        {
            _exportOptions.FbxFileFormat = FBXExporterHelper
               .GetFbxFormat(fbxFormat.Name);

            SaveAndRaise();
        }

        public void FbxFileVersionDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption fbxFileVersion)
        {
            _exportOptions.FbxFileVersion = FBXExporterHelper
               .GetFbxFileVersion(fbxFileVersion.Name);

            SaveAndRaise();
        }

        /// <summary>
        /// Shares the parse-and-save logic with external callers through SetFramerateValue.
        /// </summary>
        public void FpsDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption fpsValue)
        {
            SetFramerateValue(fpsValue.Name);
        }

        /// <summary>
        /// Handles the event when a dropdown option in the export options for Root Node Naming is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <exception cref="InvalidCastException"></exception>
        private void RootNodeNamingDropdownField_onDropdownOptionSelected(object sender, GenericDropdownOption e)
        {
            // The name must be one produced by the open-request list, since only those convert
            // back through the attribute helper.
            if (!ExportOptionAttributeHelper
                   .TryGetExportOptionEnumFromName(e.Name,
                        out ExportRootNodeNaming renamingOption))
            {
                throw new InvalidCastException($"Failed to cast {e.Name} to {nameof(ExportRootNodeNaming)}");
            }

            _exportOptions.RootNodeNaming = renamingOption;

            SaveAndRaise();
        }
        #endregion

        /// <summary>
        /// Items are added each time the menu opens, under an "Apply preset" divider and then a
        /// disabled custom-presets placeholder.
        /// </summary>
        private void ExportOptionsContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            _exportOptionsContextMenu.AddDividerLine("Apply preset");

            foreach (ExportOptionPresets.ExportPreset preset in Enum.GetValues(typeof(ExportOptionPresets.ExportPreset)))
            {
                // The foreach variable is a fresh variable per iteration in C#, so each item's
                // lambda applies its own preset.
                _exportOptionsContextMenu.AddMenuItem(new ContextMenuItem(preset.GetDescription(), () =>
                {
                    // Replaces the whole options object with one built from the preset, carrying
                    // over only the current export directory; all other settings are overwritten.
                    StudioRuntimeUnity.playerPrefs.exportOptions =
                        new ExportOptions(ExportOptionPresets.GetExportOptions(preset, _exportOptions.ExportDirectory));
                    SaveAndRaise();
                }));
            }

            _exportOptionsContextMenu.AddDividerLine("Custom presets");
            // The third argument leaves this placeholder entry non-interactive, with no action
            // attached.
            _exportOptionsContextMenu.AddMenuItem(new ContextMenuItem("Coming soon...", null, false));

            // Raised so IsExportOptionsContextMenuOpen is read again.
            RaiseOnValueChanged();
        }

        private void ExportOptionsContextMenu_onContextMenuClosed(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void IsInClipIsolationMode_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        #region Set Commercial variables

        /// <summary>
        /// Caches the three entitlement flags the dropdowns and skeleton section check when they
        /// build options or decide what is enabled.
        /// </summary>
        private void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            AccessExportAdvancedFileFormats = entitlements.AccessExportAdvancedFileFormats;
            AccessExportSkeletonPresetOverrides = entitlements.AccessExportSkeletonPresetOverrides;
            AccessExportAdvancedOptions = entitlements.AccessExportAdvancedOptions;
            RaiseOnValueChanged();
        }

        #endregion

        /// <summary>
        /// Order matters: the folder is fixed before saving so an unusable path is not written to
        /// prefs, and the view refreshes only after the save.
        /// </summary>
        private void SaveAndRaise()
        {
            SetDefaultExportFolderIfInvalid();
            StudioRuntimeUnity.playerPrefs.Save();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Returns to the settings view and clears all exporting and result flags; the progress
        /// text and value keep their last values.
        /// </summary>
        private void ResetExportWindow()
        {
            MainExportWindowVisible = true;
            IsExporting = false;
            ExportFinishedSuccess = false;
            ExportFinishedError = false;
            RaiseOnValueChanged();
        }

        #region Clip expanding

        /// <summary>
        /// Only a view state; unlike the other sections it is not stored in player prefs.
        /// </summary>
        public void ToggleIsClipsExpanded()
        {
            IsClipsExpanded = !IsClipsExpanded;
            RaiseOnValueChanged();
        }
        #endregion

        #region Export options

        public void ResetOptionsToDefault()
        {
            _exportOptions.ResetToDefault();

            SaveAndRaise();
        }

        /// <summary>
        /// ToggleCollapsibleSection flips the stored section state and returns the new value,
        /// keeping the property and player prefs in step.
        /// </summary>
        public void ToggleIsFileFormatOptionsExpanded()
        {
            IsFileFormatOptionsExpanded
                = StudioRuntimeUnity.playerPrefs.ToggleCollapsibleSection(CollapsibleSections
                   .EXPORT_FILE_FORMAT_OPTIONS);

            RaiseOnValueChanged();
        }


        public void ToggleIsSkeletonOptionsExpanded()
        {
            IsSkeletonOptionsExpanded
                = StudioRuntimeUnity.playerPrefs.ToggleCollapsibleSection(
                    CollapsibleSections.EXPORT_SKELETON_PRESET_OPTIONS);

            RaiseOnValueChanged();
        }

        public void ToggleIsMoreSettingsExpanded()
        {
            IsMoreSettingsExpanded
                = StudioRuntimeUnity.playerPrefs.ToggleCollapsibleSection(
                    CollapsibleSections.EXPORT_ADVANCED_SETTINGS);

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Each toggle below flips one flag on the shared options object and saves it at once
        /// through SaveAndRaise.
        /// </summary>
        public void ToggleExportBodySkeleton()
        {
            _exportOptions.ExportBodySkeleton = !_exportOptions.ExportBodySkeleton;

            SaveAndRaise();
        }

        public void ToggleExportTrackers()
        {
            _exportOptions.ExportTrackers = !_exportOptions.ExportTrackers;

            SaveAndRaise();
        }

        public void ToggleExportFace()
        {
            _exportOptions.ExportFace = !_exportOptions.ExportFace;

            SaveAndRaise();
        }

        public void ToggleExportBodyMesh()
        {
            _exportOptions.ExportMesh = !_exportOptions.ExportMesh;

            SaveAndRaise();
        }

        public void ToggleExportReferencePose()
        {
            _exportOptions.ExportReferencePose = !_exportOptions.ExportReferencePose;

            SaveAndRaise();
        }

        public void ToggleExtractRootMotion()
        {
            _exportOptions.ExtractRootMotion = !_exportOptions.ExtractRootMotion;

            SaveAndRaise();
        }

        /// <summary>
        /// Flips StartAnimationAtTimeZero, the value exposed as ExportAtTimeZero.
        /// </summary>
        public void ToggleTrimEmptyStartSpace()
        {
            _exportOptions.StartAnimationAtTimeZero = !_exportOptions.StartAnimationAtTimeZero;

            SaveAndRaise();
        }

        public void ToggleExportInbetweenShapes()
        {
            _exportOptions.ExportInbetweenShapes = !_exportOptions.ExportInbetweenShapes;

            SaveAndRaise();
        }

        public void ToggleUseConstantKeyReducer()
        {
            _exportOptions.UseConstKeyReducer = !_exportOptions.UseConstKeyReducer;

            SaveAndRaise();
        }

        public void ToggleEmbedTextures()
        {
            _exportOptions.EmbedTextures = !_exportOptions.EmbedTextures;

            SaveAndRaise();
        }

        public void ToggleExportAsSeparateFiles()
        {
            _exportOptions.ExportAsSeparateFiles = !_exportOptions.ExportAsSeparateFiles;
            SaveAndRaise();
        }

        public void ToggleOverrideExistingFiles()
        {
            _exportOptions.OverrideExistingFiles = !_exportOptions.OverrideExistingFiles;

            SaveAndRaise();
        }

        public void ToggleExportMeshAsSceneRoot()
        {
            _exportOptions.AlwaysExportMeshAsSceneRoot = !_exportOptions.AlwaysExportMeshAsSceneRoot;

            SaveAndRaise();
        }

        #endregion

        #region Set values for link options

        /// <summary>
        /// double.TryParse uses the current culture; "30" stores 30, while unparsable text such as
        /// "abc" keeps the previous frame rate, which is still saved and raised.
        /// </summary>
        public void SetFramerateValue(string stringValue)
        {
            _exportOptions.Framerate =
                double.TryParse(stringValue, out var value) ? value : _exportOptions.Framerate;

            SaveAndRaise();
        }
        #endregion
        #region Common button callbacks

        /// <summary>
        /// The folder is made valid first so the picker opens in an existing directory; an empty or
        /// whitespace result, as from a cancelled picker, keeps the current folder.
        /// </summary>
        public void BrowseForFolder()
        {
            SetDefaultExportFolderIfInvalid();

            var folderSelected = CrossPlatform.SelectDirectory(_exportOptions.ExportDirectory);
            if (!string.IsNullOrWhiteSpace(folderSelected))
            {
                _exportOptions.ExportDirectory = folderSelected;
            }
            SaveAndRaise();
        }
        /// <summary>
        /// Falls back to an "Exports" folder under the persistent data path when the stored path is
        /// empty, missing or contains invalid characters.
        /// </summary>
        private void SetDefaultExportFolderIfInvalid()
        {
            // All three checks must pass to keep the current path; any one failing triggers the
            // fallback.
            if (!string.IsNullOrWhiteSpace(ExportPath)
                && IOHelper.DirectoryExists(ExportPath)
                && !IOHelper.PathContainsInvalidCharacters(ExportPath))
                return;

            var defaultExportFolder = CrossPlatform.PathPersistentData("Exports");
            // Created before storing it so the existence check passes from now on.
            CrossPlatform.CreateFolderIfNotExist(defaultExportFolder);

            _exportOptions.ExportDirectory = defaultExportFolder;
            // SaveAndRaise calls this method again; that nested call returns early once the
            // created folder exists, so there is one level of recursion.
            SaveAndRaise();
        }

        /// <summary>
        /// Opens the folder only if it exists; otherwise the user is told to choose another one.
        /// </summary>
        public void OpenExportedFolder()
        {
            if (IOHelper.DirectoryExists(ExportPath))
            {
                CrossPlatform.OpenFolder(ExportPath);
            }
            else
            {
                NotificationSystem.Log(
                    $"Export path {ExportPath} not found - please choose another folder", NotificationType.Error);
            }
        }

        /// <summary>
        /// Starting hides the main window; finishing clears IsExporting and sets exactly one of the
        /// success or error flags, which stay until ResetExportWindow.
        /// </summary>
        private void SetExporting(bool isExporting, bool exportFailed = false)
        {
            if (isExporting)
            {
                MainExportWindowVisible = false;
                IsExporting = true;
            }
            else
            {
                IsExporting = false;
                if (exportFailed)
                    ExportFinishedError = true;
                else
                    ExportFinishedSuccess = true;
            }

            RaiseOnValueChanged();
        }

        public void ReturnToExportWindow()
        {
            ResetExportWindow();
        }

        /// <summary>
        /// Entry point for the export button; async void, so nothing awaits it and the older flow's
        /// await only sequences work inside this call.
        /// </summary>
        public async void Export()
        {
            // In case the user played around with the teams entitlements before exporting, we need to reset the export values again
            StudioRuntimeUnity.ResetExportOptionsToActiveTeamEntitlementsDefaults(_exportOptions);

            // A missing folder stops the export before any task or metric is created.
            if (!IOHelper.DirectoryExists(ExportPath))
            {
                NotificationSystem.Log($"Export path {ExportPath} not found - please choose another folder", NotificationType.Error);
                return;
            }

            // The cross-scene flow is taken only when the feature flag is true; an absent setting
            // defaults to false and uses the older flow.
            if (SettingsManager.Current.GetValue<bool>("FeatureFlags.UseCrossSceneExports", false))
            {
                CrossSceneExportFlow();
            }
            else
            {
                await OldExportFlow();
            }
        }

        #endregion

        /// <summary>
        /// Schedules every entry independently without touching the panel's exporting flags, so the
        /// settings window stays usable; each clip gets its own metric and its own success, cancel
        /// and failure handling.
        /// </summary>
        public void CrossSceneExportFlow()
        {
            var exportOptionsList = GetExportOptionsList();
            // An empty list only logs a warning; nothing is scheduled.
            if (exportOptionsList.Length == 0)
            {
                NotificationSystem.Log("Export input list is empty. Nothing to export.", NotificationType.Warning);
                return;
            }

            // One parent id groups all per-clip metrics of this export action.
            Guid exportInitiatedMetricParentId = Guid.NewGuid();
            // Captured once so every log line reports the scene that was active when scheduling
            // started.
            var sceneId = activeScene.sceneId;

            for (int i = 0; i < exportOptionsList.Length; i++)
            {
                ExportClipMetric exportClipTaskMetric = LiveProductionMetricFactory
                   .InitiateNewExportClipMetric(activeScene.sceneId, activeScene.world, exportInitiatedMetricParentId, exportOptionsList[i]);
                // The for-loop variable is shared across iterations, so closures that captured i
                // would read its final value; this copy pins the index for the cancel and failure
                // logs.
                int localCopy_i = i;
                try
                {
                    // The returned task is not awaited, so the loop schedules all entries and
                    // returns at once; each entry gets its own progress reporter and cancellation
                    // source.
                    StudioRuntimeUnity.ScheduleExportTask(
                        activeScene, 
                        exportOptionsList[i], 
                        new Progress<float>(), 
                        new CancellationTokenSource(),
                        exportClipTaskMetric.OnExportTaskInitiated,
                        () =>
                        {
                            // On success the analytics event is sent per clip; its data is rebuilt
                            // from the current export list at the time the callback runs.
                            _mixPanelTrackingManager.TrackExportClips(GenerateMixpanelEventData());

                            TaskHelper.FireAndForgetExecute(exportClipTaskMetric.Succeeded());
                        },
                        () => 
                        {
                            // Logging is sent to the main thread because this callback may be
                            // invoked elsewhere.
                            TaskHelper.FireAndForgetExecute(exportClipTaskMetric.Cancelled(BaseOperationLiveProductionMetric.OperationCancelledReason.UserCancelledOperation));
                            AsyncThread.RunOnMainThread(() => _logger.Warning("Export of clip was cancelled {@ExportOption} in {Scene}", exportOptionsList[localCopy_i], sceneId));
                        }, 
                        ex =>
                        {
                            TaskHelper.FireAndForgetExecute(exportClipTaskMetric.Failed(ex));
                            AsyncThread.RunOnMainThread(() => _logger.Error(ex, "Failed to export clip {@ExportOption} in {Scene}", exportOptionsList[localCopy_i], sceneId));
                        });
                }
                catch (Exception e)
                {
                    // A scheduling failure for one entry marks only that entry's metric failed and
                    // warns the user; the loop carries on with the remaining entries.
                    TaskHelper.FireAndForgetExecute(exportClipTaskMetric.Failed(e));
                    NotificationSystem.Log("Failed to schedule export task. Please contact support if error proceeds to happen.", NotificationType.Warning);
                    _logger.Error(e, "Failed to schedule export clip {@ExportOption} in {Scene}", exportOptionsList[i], sceneId);
                }
            }
        }

        /// <summary>
        /// The classical export flow that blocks the whole application while the export is in progress.
        /// </summary>
        private async Task OldExportFlow()
        {
            // Prevents a second batch from starting while one is running, because both would share
            // the counters and cached callbacks.
            if (IsExporting)
                return;

            // The exporting state is entered before the list is built, so an empty list must leave
            // it again below.
            SetExporting(true);

            var exportOptionsList = GetExportOptionsList();
            if (exportOptionsList.Length == 0)
            {
                SetExporting(false);
                NotificationSystem.Log("Export input list is empty. Nothing to export.", NotificationType.Warning);
                return;
            }
            
            // Progress<T> raises ProgressChanged through the synchronization context captured at
            // construction, so status updates are delivered there rather than on the reporting
            // thread.
            var mainProgressor = new Progress<float>();
            mainProgressor.ProgressChanged += (_, progress) => { SetExportingStatus(progress); };

            // The counter starts at the task count and each task's outcome callback takes one off;
            // for 3 clips it goes 3, 2, 1, 0 and the last decrement ends the batch.
            _totalTaskCount = exportOptionsList.Length;
            _taskCounter = _totalTaskCount;
            _failedTaskCounter = 0;
            _failedTaskExceptions = new Exception[exportOptionsList.Length];
            _latestFailedTaskException = null;

            // A single metric covers the whole list; it is marked initiated once here rather than
            // per task.
            _exportClipMetric = LiveProductionMetricFactory.InitiateNewExportClipMetric(
                activeScene.sceneId, 
                activeScene.world, 
                Guid.NewGuid(), 
                exportOptionsList);
            _exportClipMetric.OnExportTaskInitiated();

            // ??= assigns each delegate only when it is still null, so later batches reuse the
            // instances from the first.
            cachedOnExportCompleted ??= OnExportCompleted;
            cachedOnExportCancelled ??= OnExportCancelled;
            cachedOnExportFailed ??= OnExportFailed;

            for (int i = 0; i < exportOptionsList.Length; i++)
            {
                var exportOption = exportOptionsList[i];
                var progress = new Progress<float>();
                // Every task's progress is forwarded to the one main reporter, so the bar shows
                // the progress of whichever clip is reporting.
                progress.ProgressChanged += (_, progress) => { ((IProgress<float>)mainProgressor).Report(progress); };
            

                try
                {
                    // Each call is awaited before the next option is scheduled; outcomes arrive
                    // through the three cached callbacks, not through the return value.
                    await StudioRuntimeUnity.ScheduleExportTask(activeScene, exportOption, progress, new CancellationTokenSource(),
                        null, cachedOnExportCompleted, cachedOnExportCancelled, cachedOnExportFailed);
                }
                catch (Exception e)
                {
                    // A throw while scheduling is counted as that task's failure, so the counter
                    // still reaches zero and the batch can complete.
                    OnExportFailed(e);
                }
            } 
        }

        /// <summary>
        /// The clip number comes from how many tasks have finished: with 4 tasks and 3 outstanding
        /// it shows "Exporting clip 2/4".
        /// </summary>
        private void SetExportingStatus(float progress)
        {
            var currentClipNumber = _totalTaskCount - _taskCounter + 1;
            ExportingStatusText = $"Exporting clip {currentClipNumber}/{_totalTaskCount}";
            ExportProgress = progress;
            RaiseOnValueChanged();
        }
        
        /// <summary>
        /// Callback for an export task that completed.
        /// </summary>
        private void OnExportCompleted()
        {
            // Avoid race condition during application exit
            if (this == null) return;
            
            // Only the decrement that reaches zero schedules ExportProcessCompleted, so the batch
            // result is reported once even if callbacks race.
            if (Interlocked.Decrement(ref _taskCounter) == 0)
            {
                AsyncThread.RunOnMainThread(ExportProcessCompleted);
            }
        }

        /// <summary>
        /// A cancelled task counts toward completion but not as a failure; a batch with only
        /// cancellations and successes ends on the success path.
        /// </summary>
        private void OnExportCancelled()
        {
            // Avoid race condition during application exit
            if (this == null) return;
            
            if (Interlocked.Decrement(ref _taskCounter) == 0)
            {
                AsyncThread.RunOnMainThread(ExportProcessCompleted);
            }
        }

        /// <summary>
        /// Records one failure: logs it against an export option, stores the exception, and
        /// decrements the outstanding counter like the other outcome callbacks.
        /// </summary>
        private void OnExportFailed(Exception ex)
        {
            // Avoid race condition during application exit
            if (this == null) return;

            // Interlocked.Increment returns the new count, so subtracting one yields slots 0, 1, 2
            // for successive failures even when they arrive concurrently.
            var failedCounterIndex = Interlocked.Increment(ref _failedTaskCounter) - 1;
            // The list is rebuilt here and the entry at the failure-order position is the one
            // logged with the exception.
            var exportOption = GetExportOptionsList()[failedCounterIndex];

            _logger.Error(ex, "Failed to export individual clip {@ExportList} in scene {Scene}", exportOption,
                activeScene?.sceneId);

            _failedTaskExceptions[failedCounterIndex] = ex;
            // Interlocked.Exchange makes the most recent failure visible to
            // ExportProcessCompleted, which reads it after the counter reaches zero.
            Interlocked.Exchange(ref _latestFailedTaskException, ex);

            // A failure is also an outcome, so it takes part in the countdown; without this the
            // batch would never finish after an error.
            if (Interlocked.Decrement(ref _taskCounter) == 0)
            {
                AsyncThread.RunOnMainThread(ExportProcessCompleted);
            }
        }

        /// <summary>
        /// Runs on the main thread once per batch; reports failure or success to the user, metrics
        /// and analytics, offers the rating panel, then leaves the exporting state.
        /// </summary>
        private void ExportProcessCompleted()
        {
            if (_failedTaskCounter > 0)
            {
                ErrorCode errorCode;
                // GetBaseException unwraps nested inner exceptions, so an IOException wrapped in
                // another exception still selects the IO error code; any other type falls to the
                // generic code.
                switch (_latestFailedTaskException.GetBaseException())
                {
                    case IOException _:
                        errorCode = ErrorCode.EXPORT_CLIPS_FAILED_IO_EXCEPTION;
                        break;
                    case EntitlementAccessViolationException _:
                        errorCode = ErrorCode.ENTITLEMENT_MISSING;
                        break;
                    default:
                        errorCode = ErrorCode.EXPORT_CLIPS_FAILED;
                        break;
                }

                // The popup is parented to this panel's transform.
                ErrorPopupPanel.ShowMessage(errorCode, _latestFailedTaskException,
                    transform);
                TaskHelper.FireAndForgetExecute(_exportClipMetric.Failed(_latestFailedTaskException));
            }
            else
            {
                TaskHelper.FireAndForgetExecute(_exportClipMetric.Succeeded());
                // Analytics are sent only for a fully successful batch.
                _mixPanelTrackingManager.TrackExportClips(GenerateMixpanelEventData());
            }

            var hasFailedTasks = _failedTaskCounter > 0;

            // The rating prompt is attempted on both outcomes, with an action that tells success
            // from failure.
            var userRatingPanel = FloatingPanel.Get<UserRatingPanel>(FloatingPanelIdentity.USER_RATING_PANEL);
            if (hasFailedTasks)
            {
                userRatingPanel.TryShowUserRatingPanel(UserRatingActions.EXPORT_CLIPS_FAILED);
            }
            else
            {
                userRatingPanel.TryShowUserRatingPanel(UserRatingActions.EXPORT_CLIPS_SUCCESS);
            }

            // Called last so the view switches to the result state only after the popup, metrics
            // and rating prompt are handled.
            SetExporting(false, hasFailedTasks);
        }

        /// <summary>
        /// Builds fresh export entries on each call from the current UI state: only the active clip
        /// in isolation mode, otherwise every clip in the export list in list order.
        /// </summary>
        private IExportOptions[] GetExportOptionsList()
        {
            var exportOptionsList = new List<IExportOptions>();
            if (IsInClipIsolationMode)
            {
                AddClipToExportOptionsList(exportOptionsList, ScenePresenter.instance.ActiveUIClip);
            }
            else
            {
                foreach (var uiClip in _exportList)
                {
                    AddClipToExportOptionsList(exportOptionsList, uiClip);
                }
            }

            return exportOptionsList.ToArray();
        }

        /// <summary>
        /// Expands one UI clip into one or more export entries, depending on its motion count and
        /// the separate-files option.
        /// </summary>
        private void AddClipToExportOptionsList(List<IExportOptions> exportOptionsList, UIClip uiClip)
        {
            var currentClip = ScenePresenter.instance.ClipHandler.GetIClipPlayerWithGuid(uiClip.Guid);
            // Splitting needs both more than one motion and the separate-files option; a
            // single-motion clip always yields one entry.
            if (currentClip.GetClips().Count > 1 && ExportAsSeparateFiles)
            {
                var index = 1;
                // For a clip player named "Run Cycle" with three motions this gives files
                // Run_Cycle_motion_1, Run_Cycle_motion_2 and Run_Cycle_motion_3, as the index
                // starts at 1.
                var outputFileName = $"{FormatClipName(currentClip.name)}_motion";
                foreach (AnimationClip motionClip in currentClip.GetClips())
                {
                    exportOptionsList.Add(GetClipExportOptions(motionClip, outputFileName, index++));
                }
            }
            else
            {
                // The default index 0 leaves the name without a numeric suffix.
                exportOptionsList.Add(GetClipExportOptions(currentClip, FormatClipName(currentClip.name)));
            }
        }

        /// <summary>
        /// Besides removing invalid file-name characters, spaces become underscores and dots become
        /// hyphens, so "Take 1.2" becomes "Take_1-2" when nothing else is stripped.
        /// </summary>
        private string FormatClipName(string clipName)
        {
            return clipName.RemoveInvalidCharsFromFileName()
               .Replace(" ", "_")
               .Replace(".", "-");
        }

        /// <summary>
        /// Creates a per-entry options object from the shared settings and sets only the file name,
        /// the single clip to export and that clip's time range.
        /// </summary>
        private IExportOptions GetClipExportOptions(IClipPlayer currentClip, string clipName, int index = 0)
        {
            // An index of 0 keeps the name as given; any other index is appended after an
            // underscore.
            var exportOptions = new ExportOptions(_exportOptions)
            {
                FileName = index == 0 ? clipName : $"{clipName}_{index}",
                ClipGuidsToExport = new[] { currentClip.guid },
                // export the clip time range 
                Range = ExportOptionsHelper.GetTimeRangeLong(currentClip)
            };
            return exportOptions;
        }

        /// <summary>
        /// Builds analytics data from the export list as it is when called, adding one world-data
        /// entry per exported clip guid and summing the motions of those clips.
        /// </summary>
        private MixpanelExportData GenerateMixpanelEventData()
        {
            MixpanelWorldData mixpanelWorldData = new MixpanelWorldData();
            var exportOptionsList = GetExportOptionsList();
            var motionsCount = 0;
            foreach (IExportOptions exportOption in exportOptionsList)
            {
                foreach (var clipGuid in exportOption.ClipGuidsToExport)
                {
                    var clip = activeScene.world.GetClipPlayerByID(clipGuid);
                    // A clip player counts all of its motions here, so a split export and a single
                    // export of the same clip give the same motion count.
                    motionsCount += clip.GetClips().Count;

                    FilterExportTargets.GetClipExportedEntities(clip, exportOption);
                    MixpanelWorldData mixpanelExportOptions = MixpanelPropertiesBuilder.GetMixpanelWorldData(clip, exportOption.ToExposedEntityOptions());
                    mixpanelWorldData.Add(mixpanelExportOptions);
                }
            }

            // ClipsCount is the number of export entries, which counts each motion separately when
            // files are split; Options is the shared options object, not a per-entry copy.
            return new MixpanelExportData
            {
                WorldData = mixpanelWorldData,
                Options = _exportOptions,
                ClipsCount = exportOptionsList.Length,
                MotionsCount = motionsCount,
            };
        }
    }
}

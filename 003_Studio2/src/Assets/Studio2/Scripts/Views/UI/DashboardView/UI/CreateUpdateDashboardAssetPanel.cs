/*
 * Lets the user type a name for a new project or scene, a renamed project or scene, or a copied
 * scene, and sends that name to the dashboard API. Open checks whether the user is allowed, stores
 * the asset and project, and fills in the input field. Submit reads the trimmed text and picks the
 * API call from the asset type and action pair. On success the panel closes; on failure it stays
 * open and shows ErrorText. Every state change calls RaiseOnValueChanged, so bound controls read
 * TitleText, CanSubmit and ErrorText again.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Jalvorix.Smartsuit.Studio;
using JalvorixSession.models;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes.FileAPI.Dashboard;
using TMPro;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.UI.DashboardView.UI
{
    /// <summary>
    /// The popup that names a new project or scene, renames one or names the copy of a scene. Submitting sends the
    /// name to the dashboard API and closes; the user must be allowed to create (create, copy) or to modify (rename).
    /// </summary>
    public class CreateUpdateDashboardAssetPanel : FloatingPanelSerializedProperty
    {
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        [SerializeField]
        private TMP_InputField nameInputField;

        /// <summary>
        /// Kept from Open until SendName runs. Creating a project uses neither of them, and
        /// creating a scene uses only _projectId.
        /// </summary>
        private RmpAssetBase _asset;
        private ProjectId _projectId;
        private ILogger _logger;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL;
        public override bool IsBlocking => true;

        public DashboardAssetTypes AssetType { get; private set; }
        public ActionType Action { get; private set; }
        public bool IsSubmitting { get; private set; }
        public string ErrorText { get; private set; }

        /// <summary>
        /// For example, Action COPY with AssetType SCENE gives "Copy scene".
        /// </summary>
        public string TitleText => $"{ActionName} {AssetType.ToString().ToLowerInvariant()}";
        public string SubmitButtonText => ActionName;
        /// <summary>
        /// Refuses a second submit while one is still pending, and refuses an empty or
        /// whitespace-only name.
        /// </summary>
        public bool CanSubmit => !IsSubmitting && !string.IsNullOrWhiteSpace(nameInputField.text);

        private string ActionName => Action switch
        {
            ActionType.CREATE => "Create",
            ActionType.COPY => "Copy",
            _ => "Rename"
        };

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<CreateUpdateDashboardAssetPanel>().WithUnityContext(this);
            // Typing refreshes the bindings so CanSubmit stays current. Pressing submit in the
            // field goes through the same CanSubmit guard as the button.
            nameInputField.onValueChanged.AddListener(_ => RaiseOnValueChanged());
            nameInputField.onSubmit.AddListener(_ => Submit());
        }

        public void OpenCreateUpdateProjectPanel(ActionType actionType, StudioUser user, RmpProject project)
        {
            Open(DashboardAssetTypes.PROJECT, actionType, user, project, project?.project_id);
        }

        public void OpenCreateUpdateScenePanel(ActionType actionType, StudioUser user, RmpScene scene, string projectId = null)
        {
            // An explicit projectId wins over the scene's own, so a create call with a null scene
            // can still name a project.
            Open(DashboardAssetTypes.SCENE, actionType, user, scene, projectId != null ? new ProjectId(projectId) : scene?.project_id);
        }

        private void Open(DashboardAssetTypes assetType, ActionType actionType, StudioUser user, RmpAssetBase asset, ProjectId projectId)
        {
            // Editing needs rights on that specific asset, while creating and copying only need
            // the user's general create right. When the user is refused, the panel only logs a
            // warning and keeps its previous state.
            var isAllowed = actionType == ActionType.EDIT ? _dashboardAPI.CanModifyOrDeleteAsset(user, asset) : user.canCreate;
            if (!isAllowed)
            {
                _logger.Warning("User {UserId} may not {Action} the {AssetType}", user.userId, actionType, assetType);
                return;
            }

            AssetType = assetType;
            Action = actionType;
            _asset = asset;
            _projectId = projectId;
            ErrorText = null;
            // EDIT and COPY read asset.name, so both need a non-null asset. For example, copying a
            // scene named "Intro" pre-fills "Intro (copy)".
            nameInputField.text = actionType switch
            {
                ActionType.EDIT => asset.name,
                ActionType.COPY => $"{asset.name} (copy)",
                _ => ""
            };
            OpenFloatingPanel();
            RaiseOnValueChanged();
        }

        public async void Submit()
        {
            if (!CanSubmit)
            {
                return;
            }

            // Set before the await, so CanSubmit turns false and a second press or Enter is
            // ignored while the request runs.
            IsSubmitting = true;
            RaiseOnValueChanged();
            try
            {
                // The panel closes only once the call completes without throwing. On failure the
                // typed name stays in the field for another try.
                await SendName(nameInputField.text.Trim());
                CloseFloatingPanel();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Could not {Action} the {AssetType}", Action, AssetType);
                ErrorText = $"Could not {ActionName.ToLowerInvariant()} the {AssetType.ToString().ToLowerInvariant()}: {e.Message}";
            }
            IsSubmitting = false;
            RaiseOnValueChanged();
        }

        public void Cancel()
        {
            CloseFloatingPanel();
        }

        private Task SendName(string name)
        {
            // PROJECT with any action other than CREATE goes to RenameProject. For SCENE, any
            // action other than CREATE or COPY goes to RenameScene. The casts expect _asset to
            // match AssetType.
            return (AssetType, Action) switch
            {
                (DashboardAssetTypes.PROJECT, ActionType.CREATE) => _dashboardAPI.CreateProject(name),
                (DashboardAssetTypes.PROJECT, _) => _dashboardAPI.RenameProject((RmpProject)_asset, name),
                (DashboardAssetTypes.SCENE, ActionType.CREATE) => _dashboardAPI.CreateScene(_projectId, name),
                (DashboardAssetTypes.SCENE, ActionType.COPY) => _dashboardAPI.CopyScene((RmpScene)_asset, _projectId, name),
                _ => _dashboardAPI.RenameScene((RmpScene)_asset, name)
            };
        }
    }
}

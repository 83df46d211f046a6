/*
 * Drives the translate, rotate and scale gizmo for the selected scene item. Scene loads, selection
 * changes, controller-state changes and calibration each lead to SetGizmos. SetGizmos shows or
 * hides the gizmo, rebinds its drag events and moves it onto the item's handles. During a drag,
 * the ApplyOffset methods turn gizmo deltas into new handle values sent to
 * ScenePresenter.ChangeTransform with false, and end-drag resends the final value with true. Gizmo
 * size tracks distance to the gizmo camera and is refreshed on viewport changes.
 */
using Assets.Studio2.Scripts.Views.SceneView;
using EntityTypes.Enums;
using Entities.Components;
using Studio2.Scripts;
using Studio2.Scripts.Controllers.TransformGizmo;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Events;
using Studio2.Scripts.Utilities;
using UnityEngine;

public class TransformGizmoController : InjectableMonoBehaviour
{
    [SerializeField] private TransformGizmoBehaviour transformGizmoBehaviour;

    /// <summary>
    /// Scale per unit of camera distance. Example: 0.1 at 20 units gives a localScale of 2 on each
    /// axis.
    /// </summary>
    [SerializeField] private float _scaleReferenceSize = 1f;

    /// <summary>
    /// Found on the first ToggleGizmoGameObjects call. It is then used for sizing and for
    /// screen-axis rotation.
    /// </summary>
    private Camera _gizmoCamera;

    private GameObject _translateGizmo;
    private GameObject _rotateGizmo;
    private GameObject _scaleGizmo;
    /// <summary>
    /// Supplies the handles that are read and written, and its transform events trigger gizmo
    /// refreshes.
    /// </summary>
    private IHasTransformHandles _currentTransformItem;
    /// <summary>
    /// The selected entity's TransformComponent. Its rotation and local axes steer translation,
    /// rotation and per-axis scaling.
    /// </summary>
    private TransformComponent _currentTransformComponent;

    /// <summary>
    /// True while calibration runs, which hides the gizmo whatever is selected.
    /// </summary>
    private bool _forceHideGizmos;

    private TransformControllerSpace _transformControllerSpace => StudioUIManager
        .config.transformControllerSpace.Value;

    private TransformControllerState _transformControllerState => StudioUIManager.config
        .transformControllerState.Value;

    /// <summary>
    /// The handles are re-read on every access, so they always follow the current selection.
    /// </summary>
    private UIEntityTransform _positionHandle => _currentTransformItem?.Transform?.Position ?? default;

    private UIEntityTransform _rotationHandle => _currentTransformItem?.Transform?.Rotation ?? default;

    private UIEntityTransform _scaleHandle => _currentTransformItem?.Transform?.Scale ?? default;

    /// <summary>
    /// All four must hold: an item with handles, an entity with a TransformComponent, no
    /// calibration in progress, and a state other than Select.
    /// </summary>
    private bool _showGizmos =>
        _currentTransformItem != null && _currentTransformComponent != null &&
        !_forceHideGizmos && _transformControllerState != TransformControllerState.Select;

    #region Unity Methods

    protected override void Awake()
    {
        base.Awake();
        // These subscriptions last for the component's lifetime and are removed in OnDestroy.
        ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
        ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
        StudioUIManager.config.transformControllerState
            .onValueChanged += TransformControllerState_onValueChanged;
        StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
    }

    private void OnDestroy()
    {
        ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
        ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
        StudioUIManager.config.transformControllerState
            .onValueChanged -= TransformControllerState_onValueChanged;
        StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
    }

    #endregion

    #region Event Handlers

    private void ScenePresenter_onSceneLoaded(object sender, StudioRuntimes.IStudioScene e)
    {
        // A null scene stops viewport rescaling. A loaded scene caches the three gizmo objects,
        // which ToggleGizmoGameObjects later toggles.
        if (e is not null)
        {
            ViewPortEvents.OnViewPortChanged += OnViewPortChanged;
            transformGizmoBehaviour = transformGizmoBehaviour.GetComponent<TransformGizmoBehaviour>();

            _translateGizmo = transformGizmoBehaviour.TranslateGizmo;
            _rotateGizmo = transformGizmoBehaviour.RotateGizmo;
            _scaleGizmo = transformGizmoBehaviour.ScaleGizmo;
            
            UpdateGizmos();
        }
        else
        {
            ViewPortEvents.OnViewPortChanged -= OnViewPortChanged;
        }
    }

    private void ScenePresenter_onSelectedSceneItemChanged(object sender,
        SelectedSceneItemChangedEventArgs args)
    {
        // Unhooks the old item first, so its transform events no longer move the gizmo.
        if (_currentTransformItem is not null)
        {
            _currentTransformItem.Transform.onTransformHandleSet -= TransformHandles_onTransformHandleSet;
            _currentTransformItem.Transform.onTransformValuesUpdated -=
                TransformHandles_onTransformValuesUpdated;
        }

        _currentTransformItem = args.NewSelectedItem as IHasTransformHandles;
        // An entity without a TransformComponent leaves this null, which hides the gizmo through
        // _showGizmos.
        _currentTransformComponent = args.NewSelectedEntity is not null 
            && args.NewSelectedEntity.TryGetComponent(out TransformComponent transform) 
                ? transform : null;

        if (_currentTransformItem is not null)
        {
            _currentTransformItem.Transform.onTransformHandleSet += TransformHandles_onTransformHandleSet;
            _currentTransformItem.Transform.onTransformValuesUpdated += TransformHandles_onTransformValuesUpdated;
        }
        
        SetGizmos();
    }

    /// <summary>
    /// A newly set handle needs rebinding and repositioning, whereas a value update only
    /// repositions.
    /// </summary>
    private void TransformHandles_onTransformHandleSet(object sender, TransformType e)
    {
        SetGizmos();
    }

    private void TransformHandles_onTransformValuesUpdated(object sender, System.EventArgs e)
    {
        UpdateGizmos();
    }

    private void IsCalibrationInProgress_onValueChanged(object sender, bool isCalibrating)
    {
        _forceHideGizmos = isCalibrating;

        SetGizmos();
    }

    private void TransformControllerState_onValueChanged(object sender, TransformControllerState e)
    {
        SetGizmos();
    }

    private void OnViewPortChanged(object sender,
        Studio2.Scripts.Views.Entities3DView.CameraNavigationOperationType e)
    {
        // Skips rescaling while the gizmo is hidden.
        if (!_showGizmos) return;

        UpdateGizmoScale();
    }

    #endregion

    #region Gizmos Control Methods

    private void SetGizmos()
    {
        transformGizmoBehaviour.SetShowGizmos(_showGizmos);
        // Clearing before every setup keeps the listeners from stacking across repeated calls.
        ClearGizmoBindings();

        if (_showGizmos)
        {
            SetupGizmoBindings();
            UpdateGizmos();
        }
    }

    private void UpdateGizmos()
    {
        if (!_showGizmos) return;

        // Order matters. ToggleGizmoGameObjects finds the camera and calls Init on first use, and
        // UpdateGizmoScale needs that camera. Scaling also reads the position that
        // UpdateGizmoPosition has just set.
        transformGizmoBehaviour.SetAllowedTranslateAxes(_positionHandle);
        ToggleGizmoGameObjects();
        UpdateGizmoPosition();
        UpdateGizmoRotation();
        UpdateGizmoScale();
    }

    private void ToggleGizmoGameObjects()
    {
        // Unity's null check also catches a destroyed camera, which triggers a fresh lookup.
        if (_gizmoCamera == null)
        {
            _gizmoCamera =
                FindObjectOfType<GizmoCameraBehaviour>().GetComponent<Camera>();

            transformGizmoBehaviour.Init(_gizmoCamera);
        }

        if (_translateGizmo != null)
        {
            // FreeForm shows every available gizmo together. Other states show only the matching
            // one.
            _translateGizmo.SetActive(_positionHandle.IsAvailable
                                      && (_transformControllerState is TransformControllerState.Position
                                          or TransformControllerState.FreeForm));
        }

        if (_rotateGizmo != null)
        {
            _rotateGizmo.SetActive(_rotationHandle.IsAvailable
                                   && (_transformControllerState is TransformControllerState.Rotate
                                       or TransformControllerState.FreeForm));
        }

        if (_scaleGizmo != null)
        {
            _scaleGizmo.SetActive(_scaleHandle.IsAvailable
                                  && (_transformControllerState is TransformControllerState.Scale
                                      or TransformControllerState.FreeForm));
        }
    }

    private void UpdateGizmoPosition()
    {
        // The gizmo moves only when the handle really is a Position handle.
        if (_currentTransformItem == null
            || _positionHandle.Type != TransformType.Position) return;

        transformGizmoBehaviour.transform.position = _positionHandle.GetValue().ConvertToUnity();
        StudioRuntimeUnity.RequestPhysicsSyncTransformsInNextUpdate();
    }

    private void UpdateGizmoRotation()
    {
        if (_currentTransformItem == null
            || _rotationHandle.Type != TransformType.Rotation) return;

        transformGizmoBehaviour.transform.rotation = _rotationHandle.GetValue().ConvertToUnityEuler();
        StudioRuntimeUnity.RequestPhysicsSyncTransformsInNextUpdate();
    }

    private void UpdateGizmoScale()
    {
        if (_currentTransformItem == null) return;

        var distance =
            Vector3.Distance(_gizmoCamera.transform.position, transformGizmoBehaviour.transform.position);
        // Scaling with distance keeps the gizmo at a similar on-screen size as the camera moves.
        var scale = _scaleReferenceSize * distance;
        var scaleVector = Vector3.one * scale;
        transformGizmoBehaviour.transform.localScale = scaleVector;
        StudioRuntimeUnity.RequestPhysicsSyncTransformsInNextUpdate();
    }

    private void SetupGizmoBindings()
    {
        transformGizmoBehaviour.gizmoTranslateEvent.AddListener(ApplyOffsetPosition);
        transformGizmoBehaviour.gizmoRotateEvent.AddListener(ApplyOffsetRotate);
        transformGizmoBehaviour.gizmoScaleEvent.AddListener(ApplyOffsetScale);
        // The end-drag listener commits the final value once the drag is released.
        transformGizmoBehaviour.gizmoEndDragEvent.AddListener(EndTransformCommand);
    }

    /// <summary>
    /// The prefix of the enum name picks which handle to commit, so TRANSLATE_XZ commits position.
    /// Drag steps send false, and this final send uses true.
    /// </summary>
    private void EndTransformCommand(Vector3 offset, TransformGizmoActionAxis.TransformGizmoActionAxisEnum axisEnum)
    {
        var axisEnumName = axisEnum.ToString();
        if (axisEnumName.StartsWith("TRANSLATE"))
        {
            ScenePresenter.instance.ChangeTransform(_positionHandle, _positionHandle.GetValue(), true);
        }
        else if (axisEnumName.StartsWith("ROTATE"))
        {
            ScenePresenter.instance.ChangeTransform(_rotationHandle, _rotationHandle.GetValue(), true);
        }
        else if (axisEnumName.StartsWith("SCALE"))
        {
            ScenePresenter.instance.ChangeTransform(_scaleHandle, _scaleHandle.GetValue(), true);
        }
    }

    private void ClearGizmoBindings()
    {
        transformGizmoBehaviour.gizmoTranslateEvent.RemoveListener(ApplyOffsetPosition);
        transformGizmoBehaviour.gizmoRotateEvent.RemoveListener(ApplyOffsetRotate);
        transformGizmoBehaviour.gizmoScaleEvent.RemoveListener(ApplyOffsetScale);
        transformGizmoBehaviour.gizmoEndDragEvent.RemoveListener(EndTransformCommand);
    }

    private void ApplyOffsetPosition(Vector3 delta,
        TransformGizmoActionAxis.TransformGizmoActionAxisEnum actionAxis)
    {
        var rotation = _currentTransformComponent.rotation.ConvertToUnity();

        // In World space the identity rotation makes right, up and forward the world X, Y and Z
        // axes.
        if (_transformControllerSpace == TransformControllerSpace.World)
            rotation = Quaternion.identity;

        var up = rotation * Vector3.up;
        var right = rotation * Vector3.right;
        var forward = rotation * Vector3.forward;

        var position = _positionHandle.GetValue().ConvertToUnity();


        // A single axis keeps only the part of the delta along that axis, and a plane adds two
        // projections. Example: a local rotation of 90° about Y turns right into (0,0,-1), so a
        // delta of (1,0,2) on TRANSLATE_X moves (0,0,2). An axis with no case leaves the position
        // unchanged, and it is still sent.
        switch (actionAxis)
        {
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_X:
                position += Vector3.Project(delta, right);
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_Y:
                position += Vector3.Project(delta, up);
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_Z:
                position += Vector3.Project(delta, forward);
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XY:
                position += Vector3.Project(delta, right);
                position += Vector3.Project(delta, up);
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XZ:
                position += Vector3.Project(delta, right);
                position += Vector3.Project(delta, forward);
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_YZ:
                position += Vector3.Project(delta, up);
                position += Vector3.Project(delta, forward);
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XYZ:
                position += delta;
                break;
        }

        ScenePresenter.instance.ChangeTransform(_positionHandle, position.ConvertToEntity(), false);
    }

    private void ApplyOffsetRotate(float delta,
        TransformGizmoActionAxis.TransformGizmoActionAxisEnum actionAxis)
    {
        var currentRotation = _currentTransformComponent.rotation.ConvertToUnity();
        var gizmoTransform = transformGizmoBehaviour.transform;

        var axis = Vector3.zero;
        switch (actionAxis)
        {
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_X:
                // Rotating the gizmo about its own right leaves its right vector unchanged, so
                // axis matches the rotation just applied. The gizmo visibly turns during the drag.
                gizmoTransform.RotateAround(gizmoTransform.position, gizmoTransform.right, delta);
                axis = gizmoTransform.right;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_Y:
                gizmoTransform.RotateAround(gizmoTransform.position, gizmoTransform.up, delta);
                axis = gizmoTransform.up;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_Z:
                gizmoTransform.RotateAround(gizmoTransform.position, gizmoTransform.forward, delta);
                axis = gizmoTransform.forward;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_XYZ:
                // The free rotation ring turns about the camera's view direction.
                gizmoTransform.RotateAround(gizmoTransform.position, _gizmoCamera.transform.forward, delta);
                axis = _gizmoCamera.transform.forward;
                break;
        }

        // Multiplying on the left turns the entity's current rotation about the chosen world-space
        // axis by delta degrees.
        var rotation = Quaternion.AngleAxis(delta, axis) * currentRotation;

        ScenePresenter.instance.ChangeTransform(_rotationHandle,
            rotation.ConvertToEntityEuler(), false);
    }

    private void ApplyOffsetScale(Vector3 delta,
        TransformGizmoActionAxis.TransformGizmoActionAxisEnum actionAxis)
    {
        // Scaling is relative to the current value, so each drag step grows or shrinks in
        // proportion.
        var currentScale = _scaleHandle.GetValue().ConvertToUnity();

        Vector3 amount;
        switch (actionAxis)
        {
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.SCALE_XYZ:
                // Example: a scale of (2,2,2) with delta.x 0.1 and delta.y 0.05 adds
                // (0.3,0.3,0.3), giving (2.3,2.3,2.3).
                amount = currentScale * delta.x;
                amount += currentScale * delta.y;
                currentScale += amount;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.SCALE_X:
                amount = currentScale;
                // The delta is projected onto the entity's local right, and only the x part of
                // that projection is used. Example: right (1,0,0), delta (0.2,0.5,0) and x scale 3
                // give 3 + 3 * 0.2 = 3.6.
                amount.x += currentScale.x * Vector3.Project(delta, _currentTransformComponent.right.ConvertToUnity())
                    .x;
                currentScale = amount;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.SCALE_Y:
                amount = currentScale;
                amount.y += currentScale.y * Vector3.Project(delta, _currentTransformComponent.up.ConvertToUnity()).y;
                currentScale = amount;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.SCALE_Z:
                amount = currentScale;
                amount.z += currentScale.z *
                            Vector3.Project(delta, _currentTransformComponent.forward.ConvertToUnity()).z;
                currentScale = amount;
                break;
        }

        // Sent with false during the drag. EndTransformCommand resends the final value with true.
        ScenePresenter.instance.ChangeTransform(_scaleHandle,
            currentScale.ConvertToEntity(), false);
    }

    #endregion
}

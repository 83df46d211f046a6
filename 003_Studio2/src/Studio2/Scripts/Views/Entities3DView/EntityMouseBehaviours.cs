/*
 * Handles mouse clicks and hover on an entity in the 3D view and, for actors only, drops of body,
 * hand and face live inputs and of characters. Initialize records the entity's type; the actor
 * path also keeps the drop receiver, finds the NewtonComponent under the entity's root and
 * subscribes to dropped operations. A drop either pairs the dragged live input with that
 * NewtonComponent through the scene presenter or retargets the actor to the dropped character.
 * Each failure is wrapped in an error-code exception and shown in a popup. Mouse callbacks do
 * nothing while the UI context blocks actions or while the pointer is outside the 3D viewport.
 */
using System;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using EntityTypes.Enums;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.MessageBox;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    public class EntityMouseBehaviours : MonoBehaviour
    {
        #region Params

        private DragAndDropReceiver3D _dragAndDropReceiver;
        private Entity _entity;
        /// <summary>
        /// Assigned only on the actor path, which is also the only path that subscribes; OnDestroy
        /// relies on this to decide whether to unsubscribe.
        /// </summary>
        private NewtonComponent _newtonComponent=null;
        private IStudioScene _activeScene;
        private EntityType _entityType;

        /// <summary>
        /// These read the shared StudioUIManager config on every access, so hover state is global
        /// rather than held by this component.
        /// </summary>
        private EventVariable<Entity> _hoveredActor => StudioUIManager.config.hoveredActor;
        private EventVariable<Entity> _hoveredCharacter => StudioUIManager.config.hoveredCharacter;
        private EventVariable<bool> _isHovering3DViewport => StudioUIManager.config.isHovering3DViewport;

        #endregion

        private void OnDestroy()
        {
            if (_newtonComponent != null)
                _dragAndDropReceiver.onDragAndDropOperationReceived -= DragAndDropReceiver_onDragAndDropOperationReceived;
        }


        public void Initialize(Entity entity, DragAndDropReceiver3D receiver3D, IStudioScene activeScene)
        {
            _entity = entity;
            _activeScene = activeScene;
            // The entity type is stored once here and drives every later switch; only Actor gets
            // any setup.
            _entityType = EntityTypeHelper.GetEntityType(entity);

            switch (_entityType)
            {
                case EntityType.Coil:
                    break;
                case EntityType.Character:
                    break;
                case EntityType.Device:
                    break;
                case EntityType.Actor:
                    SetDragAndDropReceiverReference(receiver3D);
                    _newtonComponent = entity.root.GetComponentInChildren<NewtonComponent>();
                    InitializeActorDragAndDrop();
                    break;
            }
        }
        
        private void InitializeActorDragAndDrop()
        {
            // Bit flags combined with OR; the handler compares operationType by equality, so each
            // received operation is expected to carry one of these flags.
            DragAndDropObjectType acceptedObjectTypes =
                DragAndDropObjectType.INPUT_DEVICE_BODY |
                DragAndDropObjectType.INPUT_DEVICE_HAND_LEFT |
                DragAndDropObjectType.INPUT_DEVICE_FACE |
                DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT |
                DragAndDropObjectType.CHARACTER;

            _dragAndDropReceiver.SetReceiverValidTypes(acceptedObjectTypes);
            _dragAndDropReceiver.Initialize();
            _dragAndDropReceiver.onDragAndDropOperationReceived += DragAndDropReceiver_onDragAndDropOperationReceived;
        }

        private void SetDragAndDropReceiverReference(DragAndDropReceiver3D receiver)
        {
            _dragAndDropReceiver = receiver;
        }

        /// <summary>
        /// An async void handler cannot pass exceptions to the event raiser, so every failure is
        /// caught here and shown in a popup rather than thrown.
        /// </summary>
        private async void DragAndDropReceiver_onDragAndDropOperationReceived(object sender, DragAndDropOperationEventArgs e)
        {
            try
            {
                if (e.operationType == DragAndDropObjectType.INPUT_DEVICE_BODY)
                {
                    try
                    {
                        BodyCaptureLiveAction bodyCaptureLiveAction = e.sender.BodyCaptureLiveActionToSend;
                        // Pairing targets the NewtonComponent found at initialization; the final
                        // false argument is passed unchanged for body, hand and face pairings
                        // alike.
                        await SceneView.ScenePresenter.instance.PairLiveInputWithActor(_newtonComponent,
                            bodyCaptureLiveAction.GetLiveInputComponent<BaseLiveInputComponent>(),
                            false);
                    }
                    catch (Exception ex)
                    {
                        throw new ErrorCodeException(ErrorCode.PAIR_BODY_TO_ACTOR_FAILED, ex);
                    }
                }
                else if (e.operationType == DragAndDropObjectType.INPUT_DEVICE_HAND_LEFT ||
                        e.operationType == DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT)
                {
                    try
                    {
                        SmartgloveLiveAction smartgloveLiveAction = e.sender.SmartgloveLiveActionToSend;
                        await SceneView.ScenePresenter.instance.PairLiveInputWithActor(_newtonComponent,
                            smartgloveLiveAction.GetLiveInputComponent<SmartglovesComponent>(),
                            false);
                    }
                    catch (Exception ex)
                    {
                        throw new ErrorCodeException(ErrorCode.PAIR_HAND_TO_ACTOR_FAILED, ex);
                    }
                }
                else if (e.operationType == DragAndDropObjectType.INPUT_DEVICE_FACE)
                {
                    try
                    {
                        FaceCaptureLiveAction faceCaptureLiveAction = e.sender.FaceCaptureLiveActionToSend;
                        await SceneView.ScenePresenter.instance.PairLiveInputWithActor(_newtonComponent,
                            faceCaptureLiveAction.GetLiveInputComponent<FaceCaptureComponent>(),
                            false);
                    }
                    catch (Exception ex)
                    {
                        throw new ErrorCodeException(ErrorCode.PAIR_FACE_TO_ACTOR_FAILED, ex);
                    }
                }
                else if (e.operationType == DragAndDropObjectType.CHARACTER)
                {
                    try
                    {
                        // Retargeting is synchronous, unlike the pairing calls, and uses the scene
                        // given to Initialize.
                        StudioRetargetingHelper.RetargetActorToCharacter(_activeScene, _entity, e.sender.CharacterObjectToSend);
                    }
                    catch (Exception ex)
                    {
                        throw new ErrorCodeException(ErrorCode.RETARGET_ACTOR_FAILED, ex);
                    }
                }

            }
            catch (ErrorCodeException ex)
            {
                ErrorPopupPanel.ShowMessage(ex, transform);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DRAG_AND_DROP_FAILED, ex, transform);
            }
        }

        #region Mouse events
        /// <summary>
        /// Unity calls this when the entity's collider is clicked.
        /// </summary>
        private void OnMouseDown()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates())
                return;

            if (_isHovering3DViewport.Value && !UnityEngine.Input.GetKey(KeyCode.LeftAlt)) // We don't want to select an object when we move the camera
            {
                switch(_entityType)
                {
                    // Props are ignored, the four listed types select the entity's root, and an
                    // unrecognised type throws NotSupportedException.
                    case EntityType.Prop:
                        break;
                    case EntityType.Actor:
                    case EntityType.Coil:
                    case EntityType.Character:
                    case EntityType.Device:
                        ScenePresenter.instance.SelectSceneItem(_entity.root);
                        break;
    
                    default:
                        throw new NotSupportedException(_entityType.ToString());
                }
            }
        }

        private void OnMouseEnter()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates())
                return;

            if (_isHovering3DViewport.Value)
            {
                switch(_entityType)
                {
                    case EntityType.Coil:
                    case EntityType.Prop:
                    case EntityType.Device: // Currently we don't want to highlight these objects
                        break;
                    case EntityType.Actor:
                        // Hover is set through the config methods, while OnMouseExit clears the
                        // same variables by assigning null directly.
                        StudioUIManager.config.HoverActor(_entity);    
                        break;
                    case EntityType.Character:
                        StudioUIManager.config.HoverCharacter(_entity);
                        break;
                    
                    default:
                         throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void OnMouseExit()
        {
            // When actions are blocked or the pointer has left the viewport, the hover value is
            // left as it was.
            if (StudioUIManager.uiContextManager.BlockActionInStates())
                return;

            if (_isHovering3DViewport.Value)
            {
                switch(_entityType)
                {
                    case EntityType.Coil:
                    case EntityType.Prop:
                    case EntityType.Device: // Currently we don't want to highlight these objects
                        break;
                    case EntityType.Actor:
                        _hoveredActor.Value = null;
                        break;
                    case EntityType.Character:
                        _hoveredCharacter.Value = null;
                        break;
                    
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        #endregion
    }
}

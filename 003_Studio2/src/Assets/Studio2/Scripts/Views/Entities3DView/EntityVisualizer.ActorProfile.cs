using System.Linq;
using Entities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    /// <summary>
    /// The actor being added or edited in the actor-profile panel: a new actor is shown before it joins the scene,
    /// and while a profile is edited the other actors and characters are hidden.
    /// </summary>
    public partial class EntityVisualizer
    {
        private Entity _tempActor;

        /// <summary>Shows an actor the panel created and that is not in the scene yet.</summary>
        public void ConvertTempActorEntityToUnity(Entity actorEntity)
        {
            // Only one new actor is shown at a time: the previous one is removed before this one
            // takes its place.
            DeleteTempActor();
            _tempActor = actorEntity;
            OnEntityCreated(actorEntity);
        }

        /// <summary>Removes the shown new actor unless it has joined the scene meanwhile.</summary>
        public void DeleteTempActor()
        {
            // An actor that has joined the scene's root entities meanwhile is left to the scene.
            // With no scene loaded, the actor is always removed.
            if (_tempActor != null && LoadedScene?.world.RootEntities.Contains(_tempActor) != true)
                OnEntityRemoved(_tempActor);
            _tempActor = null;
        }

        public void ChangeColorOfVisualizedEntity(Entity entity, Color color)
        {
            if (TryGetVisualizedEntity(entity, out var visualizedEntity))
                visualizedEntity.SetColor(color);
        }

        /// <summary>A preset is edited without an actor (null): nothing is hidden for it.</summary>
        public void SetActorProfileEditVisibility(bool isEditing, Entity actorEntity) =>
            ShowOnlyTheseAnimatedEntities(isEditing && actorEntity != null, actorEntity == null ? null : new[] { actorEntity });
    }
}

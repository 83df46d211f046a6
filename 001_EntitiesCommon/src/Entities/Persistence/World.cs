using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Entities.Abstractions.Generics;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Events;
using Entities.Persistence.IWorld;
using Newtonsoft.Json;

namespace Entities.Persistence
{
    /// <summary>The entities of a scene, its clips and live actions, the active clip and the property watches.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class World : WorldBase, IWorldOfEntities
    {
        private readonly Dictionary<int, (EntityComponent component, string propertyName)> _watches =
            new Dictionary<int, (EntityComponent, string)>();

        private readonly object _watchLock = new object();
        private int _nextWatchId = 1;

        [JsonProperty("name", Order = 0)]
        public string Name;

        public readonly EventList<Entity> RootEntities = new EventList<Entity>();

        [JsonProperty("animation", Order = 2)]
        public readonly WorldAnimation animation = new WorldAnimation();

        public World() : this(null)
        {
        }

        public World(string name)
        {
            Name = name;
        }

        public IClipPlayer activeClip { get; private set; }

        public event EventHandler<ComponentPropertyChangedEvent> OnComponentPropertyValueChanged;
        public event EventHandler<ActiveClipEventArg> onSetActiveClip;
        public event EventHandler<ActiveClipEventArg> onClearActiveClip;
        public event EventHandler<Entity> onEntityRemoved;

        [JsonProperty("entities", Order = 1, ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<Entity> SerializedRootEntities
        {
            get => RootEntities.ToList();
            set
            {
                RootEntities.Clear();
                foreach (var entity in value)
                    AddEntity(entity);
            }
        }

        /// <summary>Every entity of the world, roots first, then their descendants.</summary>
        public IEnumerable<Entity> entities => RootEntities.ToList().SelectMany(e => e.GetSelfAndDescendants());

        public void AddEntity(Entity entity)
        {
            entity.SetWorld(this);
            RootEntities.Add(entity);
        }

        public bool RemoveEntity(Entity entity)
        {
            if (!RootEntities.Remove(entity))
                return false;

            lock (_watchLock)
            {
                var owned = entity.GetSelfAndDescendants().SelectMany(e => e.components).ToHashSet();
                foreach (var id in _watches.Where(w => owned.Contains(w.Value.component)).Select(w => w.Key).ToList())
                    _watches.Remove(id);
            }

            entity.SetWorld(null);
            onEntityRemoved?.Invoke(this, entity);
            return true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (var clip in animation.sceneAnimationClips)
                clip.ResolveReferences(this);

            foreach (var retarget in entities.Select(e => e.GetComponent<RetargetedSkinSourceComponent>()).Where(r => r != null))
                retarget.target.Resolve(this);

            // live actions are not saved: each saved device entity gets its own back, offline until its device connects
            foreach (var device in RootEntities.Select(e => e.GetComponent<BaseLiveInputComponent>()).Where(d => d != null))
                animation.sceneLiveActions.Add(device.CreateLiveAction());
            foreach (var actor in GetActors())
                actor.RestorePairings(this);
        }

        public Entity GetEntityByGuid(Guid guid) => entities.FirstOrDefault(e => e.guid == guid);

        /// <summary>A clip of the world by guid: a top-level clip, or a clip inside one of the world's clip groups.</summary>
        public IClipPlayer GetClipPlayerByID(Guid guid) =>
            animation.sceneAnimationClips.FirstOrDefault(c => c.guid == guid) ??
            animation.sceneAnimationClips.SelectMany(c => c.GetClips()).FirstOrDefault(c => c.guid == guid);

        public void SetActiveClip(IClipPlayer clip)
        {
            if (clip == null)
            {
                ClearActiveClip();
                return;
            }

            activeClip = clip;
            onSetActiveClip?.Invoke(this, new ActiveClipEventArg(clip));
        }

        public void ClearActiveClip()
        {
            var previous = activeClip;
            activeClip = null;
            onClearActiveClip?.Invoke(this, new ActiveClipEventArg(previous));
        }

        /// <summary>
        /// Raises the world's events that wait to be raised. This world raises each event when its change happens, so
        /// none wait: the entities' views are already up to date when this is called.
        /// </summary>
        public void FireCurrentEventQueue()
        {
        }

        public int RegisterComponentPropertyValueChange(EntityComponent component, string propertyName)
        {
            lock (_watchLock)
            {
                var id = _nextWatchId++;
                _watches[id] = (component, propertyName);
                return id;
            }
        }

        public void UnRegisterComponentPropertyValueChange(int changeId)
        {
            lock (_watchLock)
                _watches.Remove(changeId);
        }

        /// <summary>Called by components when a property changes: raises the event once for every watch on that property.</summary>
        internal void NotifyComponentPropertyChanged(EntityComponent component, string propertyName, object value)
        {
            List<int> keys;
            lock (_watchLock)
                keys = _watches.Where(w => w.Value.component == component && w.Value.propertyName == propertyName)
                    .Select(w => w.Key).ToList();

            foreach (var key in keys)
                OnComponentPropertyValueChanged?.Invoke(this, new ComponentPropertyChangedEvent(key, component, propertyName, value));
        }
    }
}

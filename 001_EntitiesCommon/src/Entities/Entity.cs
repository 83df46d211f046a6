/*
 * A tree node that owns its children and holds at most one component per exact type. Each entity
 * starts with a TransformComponent. AddChild keeps the parent link, the child lists and the world
 * reference consistent down the subtree. Json.NET restores state through private list properties
 * whose setters rebuild through AddComponent and AddChild, so owner and parent links are set again
 * after loading. Component lookups match by assignability and search in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Persistence;
using Newtonsoft.Json;

namespace Entities
{
    /// <summary>A node of the world: a name, a place in the hierarchy and a set of components.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Entity : SceneElement
    {
        /// <summary>
        /// Adding here directly skips the same-type replacement and the owner assignment that
        /// AddComponent performs.
        /// </summary>
        public readonly EventList<EntityComponent> components = new EventList<EntityComponent>();

        /// <summary>
        /// Kept private so that children only change through AddChild, which sets the parent.
        /// </summary>
        private readonly List<Entity> _children = new List<Entity>();

        public event EventHandler<string> onEntityRenamed;

        public Entity() : this("Entity")
        {
        }

        public Entity(string name)
        {
            base.name = name;
            // RemoveComponent refuses to remove this. On load, the serialized component list
            // replaces it.
            AddComponent(new TransformComponent());
        }

        /// <summary>The entity's name; setting it renames the entity.</summary>
        public new string name
        {
            get => base.name;
            // The new modifier hides the base name, so assignments go through Rename and raise
            // onEntityRenamed; writes to base.name raise nothing.
            set => Rename(value);
        }

        public Entity parent { get; private set; }

        public World world { get; internal set; }

        /// <summary>
        /// Recurses up the parent chain; a root returns itself.
        /// </summary>
        public Entity root => parent == null ? this : parent.root;

        public IReadOnlyList<Entity> children => _children;

        public int childCount => _children.Count;

        public Entity GetChild(int index) => _children[index];

        /// <summary>
        /// Looked up on each access by a linear search of the components.
        /// </summary>
        public TransformComponent transform => GetComponent<TransformComponent>();

        /// <summary>True while the entity is driven by live input.</summary>
        public bool isLive { get; set; }

        /// <summary>
        /// Order 1 loads components before children. Replace makes Json.NET hand a fresh list to
        /// the setter instead of filling the one from the getter, which here is a copy and would be
        /// lost.
        /// </summary>
        [JsonProperty("components", Order = 1, ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<EntityComponent> SerializedComponents
        {
            get => components.ToList();
            set
            {
                // Clearing drops the constructor's default transform, so the serialized one takes
                // its place.
                components.Clear();
                foreach (var component in value)
                    AddComponent(component);
            }
        }

        [JsonProperty("children", Order = 2, ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<Entity> SerializedChildren
        {
            // This returns the live list. Without Replace above, children would be appended
            // straight into it with no parent link.
            get => _children;
            set
            {
                _children.Clear();
                foreach (var child in value)
                    AddChild(child);
            }
        }

        public bool IsRoot() => parent == null;

        public void Rename(string newName)
        {
            // An equal name raises no event.
            if (name == newName)
                return;

            base.name = newName;
            onEntityRenamed?.Invoke(this, newName);
        }

        public void AddChild(Entity child)
        {
            // Detaching from the old parent first keeps the child in only one list. Re-adding it
            // to the same parent moves it to the end.
            child.parent?._children.Remove(child);
            child.parent = this;
            _children.Add(child);
            // The child and all its descendants take this entity's world, which may be null.
            child.SetWorld(world);
        }

        internal void SetWorld(World newWorld)
        {
            world = newWorld;
            foreach (var child in _children)
                child.SetWorld(newWorld);
        }

        public IEnumerable<Entity> GetSelfAndDescendants()
        {
            yield return this;
            // Lazy, depth-first, pre-order: A with children B (which has child D) and C yields A,
            // B, D, C.
            foreach (var descendant in _children.SelectMany(c => c.GetSelfAndDescendants()))
                yield return descendant;
        }

        public T AddComponent<T>(T component) where T : EntityComponent
        {
            // The match is on exact type, so a subclass and its base type can both be present; a
            // same-type component is replaced.
            var existing = components.FirstOrDefault(c => c.GetType() == component.GetType());
            if (existing != null)
                components.Remove(existing);

            component.entity = this;
            components.Add(component);
            return component;
        }

        public T AddComponentIfNotExist<T>() where T : EntityComponent, new()
        {
            // The check uses OfType, so an existing subclass of T counts and no new component is
            // added.
            return TryGetComponent(out T component) ? component : AddComponent(new T());
        }

        public bool RemoveComponent(EntityComponent component)
        {
            // Returns false for the transform and for a component not in the list.
            if (component is TransformComponent || !components.Remove(component))
                return false;

            component.entity = null;
            return true;
        }

        public T GetComponent<T>() where T : class
        {
            TryGetComponent(out T component);
            return component;
        }

        public bool TryGetComponent<T>(out T component) where T : class
        {
            // Returns the first component in list order whose type is T or derives from or
            // implements it.
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        public bool TryGetComponentWithInterface<T>(out T component) where T : class
        {
            // Same as TryGetComponent, since OfType already matches interfaces.
            return TryGetComponent(out component);
        }

        public T GetComponentInChildren<T>() where T : class
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            // Includes this entity's own components first, then descendants in pre-order.
            return GetSelfAndDescendants().SelectMany(e => e.components.OfType<T>()).ToArray();
        }

        public override string ToString() => name;
    }
}

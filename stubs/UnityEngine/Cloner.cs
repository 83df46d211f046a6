// Stand-in for Unity's serializer as Object.Instantiate and AddComponent use it: copies a GameObject with its components and
// children, copying the components' serialized fields (public or [SerializeField]) and remapping references to objects inside
// the copied hierarchy; and gives a new component's null serialized fields the values Unity's serializer gives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Skip = new object();

        internal static Object Clone(Object original, Transform parent)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (!(original is GameObject) && !(original is Component))
            {
                Object copy = (Object)CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = Build(source, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                    InitializeSerializedFields(pair.Value, 0);
                }
            }
            if (parent != null)
            {
                root.transform.AttachTo(parent);
            }
            UnityPlayerLoop.HierarchyAdded(root);
            return (Object)map[original];
        }

        private static GameObject Build(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes, false);
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.SetActiveWithoutNotify(source.activeSelf);
            map[source] = copy;
            foreach (Component component in source.components)
            {
                if (component.destroyed)
                {
                    continue;
                }
                if (component is Transform)
                {
                    map[component] = copy.transform;
                    continue;
                }
                Component clone = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachComponent(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                Build(child.gameObject, map).transform.AttachTo(copy.transform);
            }
            return copy;
        }

        private static object CreateInstance(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        /// <summary>The fields Unity serializes: public or [SerializeField], neither readonly nor [NonSerialized].</summary>
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static bool IsSerializableClass(Type type) =>
            type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly
            && !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type);

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo field in SerializedFields(source.GetType()))
            {
                object value = CopyValue(field.GetValue(source), map, depth);
                if (value != Skip)
                {
                    field.SetValue(target, value);
                }
            }
        }

        /// <summary>
        /// Unity's serializer leaves no serialized field null but object references: a null string becomes "", a null array
        /// or List empty, a null [Serializable] class (a UnityEvent among them) a new instance, filled the same way.
        /// </summary>
        internal static void InitializeSerializedFields(object target, int depth)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                Type type = field.FieldType;
                object value = field.GetValue(target);
                if (value == null)
                {
                    if (type == typeof(string))
                    {
                        value = "";
                    }
                    else if (type.IsArray)
                    {
                        value = Array.CreateInstance(type.GetElementType(), 0);
                    }
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        value = Activator.CreateInstance(type);
                    }
                    else if (IsSerializableClass(type) && depth < 10)
                    {
                        value = CreateInstance(type);
                    }
                    field.SetValue(target, value);
                }
                if (value != null && IsSerializableClass(value.GetType()) && depth < 10)
                {
                    InitializeSerializedFields(value, depth + 1);
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object unityObject)
            {
                return map.TryGetValue(unityObject, out object mapped) ? mapped : unityObject;
            }
            Type type = value.GetType();
            // Every struct is copied whole, even one without [Serializable] or with
            // [NonSerialized] fields inside, which Unity's serializer would not copy.
            if (type.IsValueType || value is string)
            {
                return value;
            }
            // An element of a type Unity would not serialize becomes null here, keeping the
            // length, whereas Unity leaves such an array or list field out entirely. A null
            // element of a [Serializable] class also stays null, where Unity's serializer would
            // give it a new instance, and InitializeSerializedFields does not reach elements
            // either.
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object element = CopyValue(array.GetValue(i), map, depth);
                    copy.SetValue(element == Skip ? null : element, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object element = CopyValue(item, map, depth);
                    copy.Add(element == Skip ? null : element);
                }
                return copy;
            }
            if (IsSerializableClass(type) && depth < 10)
            {
                object copy = CreateInstance(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }
    }
}

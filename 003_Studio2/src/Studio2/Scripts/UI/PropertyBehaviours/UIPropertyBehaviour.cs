/*
 * Reads a field or property, named by path, from the parent serialized-property object and
 * republishes its value through typed UnityEvents that derived components listen to. ResolveObject
 * finds the member, subscribes to the object's onValueChanged and does a first read. Each change
 * notification then queues a read on the main thread. ReadValue casts the value according to
 * propertyType and raises only the matching event; bools are also sent negated. Derived classes
 * set propertyType and add listeners in Awake, before Start runs Resolve.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Entities.Abstractions.Helper;
using Entities.Helper;
using Serilog;
using Studio2.CustomInspector;
using UnityEngine;
using UnityEngine.Events;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.UI
{
    public class UIPropertyBehaviour : UIPropertyBehaviourBase
    {
        /// <summary>
        /// Used by SetPropertyType; a type missing from this table is rejected with an error,
        /// leaving propertyType unchanged.
        /// </summary>
        public static readonly Dictionary<Type, PropertyType> propertyTypeToTypeDictionary = new Dictionary<Type, PropertyType>()
        {
            { typeof(string), PropertyType.String },
            { typeof(int), PropertyType.Int },
            { typeof(float), PropertyType.Float },
            { typeof(double), PropertyType.Double },
            { typeof(bool), PropertyType.Bool },
            { typeof(Texture2D), PropertyType.Texture2D},
            { typeof(Color), PropertyType.Color},
            { typeof(Sprite), PropertyType.Sprite},
            { typeof(Guid), PropertyType.Guid},
        };

        public PropertyType propertyType;

        public UnityEvent<string> OnReadValueAsString;
        public UnityEvent<int> OnReadValueAsInt;
        public UnityEvent<float> OnReadValueAsFloat;
        public UnityEvent<double> OnReadValueAsDouble;
        public UnityEvent<bool> OnReadValueAsBool;
        public UnityEvent<bool> OnReadValueAsInverseBool;
        public UnityEvent<Texture2D> OnReadValueAsTexture2D;
        public UnityEvent<Sprite> OnReadValueAsSprite;
        public UnityEvent<Color> OnReadValueAsColor;

        public System.Reflection.MemberInfo reflectedMember;

        private ILogger _logger;
        /// <summary>
        /// Cached once so every queued read for this instance uses the same key.
        /// </summary>
        private int HashCode;

        protected override void Awake()
        {
            base.Awake();
            HashCode = GetHashCode();
            _logger = Logger.GetLogger<UIPropertyBehaviour>().WithUnityContext(this);
        }

        /// <summary>
        /// Unsubscribing keeps a destroyed component from receiving change notifications from an
        /// object that outlives it.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (serializedPropertyObject != null)
            {
                serializedPropertyObject.onValueChanged -= SerializedPropertyObject_onValueChanged;
            }
            ClearAllEventListeners();
        }

        /// <summary>
        /// Returns null and raises nothing in edit mode or before a member is resolved. Otherwise
        /// it returns the raw value after raising the event.
        /// </summary>
        protected virtual object ReadValue()
        {
            if (!Application.isPlaying)
            {
                return null;
            }
            if (reflectedMember == null)
            {
                return null;
            }
            var value = ReflectionHelper.GetValue(reflectedMember, serializedPropertyObject);
            switch (propertyType)
            {
                // There is no Guid event, so a Guid goes out through the string event in its
                // standard text form.
                case PropertyType.Guid:
                    OnReadValueAsString?.Invoke(((Guid)value).ToString());
                    break;
                case PropertyType.String:
                    OnReadValueAsString?.Invoke(value as string);
                    break;
                case PropertyType.Int:
                    // Unboxing needs the exact type: an int member with propertyType Float throws
                    // InvalidCastException, so propertyType must match the member's real type.
                    OnReadValueAsInt?.Invoke((int)value);
                    break;
                case PropertyType.Float:
                    OnReadValueAsFloat?.Invoke((float)value);
                    break;
                case PropertyType.Double:
                    OnReadValueAsDouble?.Invoke((double)value);
                    break;
                case PropertyType.Bool:
                    OnReadValueAsBool?.Invoke((bool)value);
                    // Both bool events fire on every read, so a value of true sends true to plain
                    // listeners and false to inverted ones.
                    OnReadValueAsInverseBool?.Invoke(!(bool)value);
                    break;
                case PropertyType.Texture2D:
                    OnReadValueAsTexture2D?.Invoke(value as Texture2D);
                    break;
                case PropertyType.Sprite:
                    OnReadValueAsSprite?.Invoke(value as Sprite);
                    break;
                case PropertyType.Color:
                    OnReadValueAsColor?.Invoke((Color)value);
                    break;
            }

            return value;
        }

        private void SerializedPropertyObject_onValueChanged(object sender, EventArgs e)
        {
            // The read runs on the main thread because it raises UnityEvents that change Unity
            // objects, while the notification may arrive on another thread. The key combines a
            // fixed prefix with this instance's cached hash code.
            AsyncThread.RunUniqueActionOnMainThread("UIPropertyBehaviour" + HashCode, () => ReadValue());
        }

        public void SetPropertyType(Type type)
        {
            if (!propertyTypeToTypeDictionary.ContainsKey(type))
            {
                _logger.Error($"Unsupported type:{type}", transform);
                return;
            }
            propertyType = propertyTypeToTypeDictionary[type];
        }

        protected override void ResolveObject()
        {
            foreach (var member in serializedPropertyObject.GetType().GetAllMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (member.Name == path)
                {
                    reflectedMember = member;
                    break;
                }
            }
            if (reflectedMember == null)
            {
                if (Application.isPlaying)
                    _logger.Error("No member found with {path} on {GameObjectName} ({@GameObjectPath})", path, gameObject.name, gameObject);
                return;
            }
            // Removing before adding means repeated Resolve calls leave exactly one subscription.
            serializedPropertyObject.onValueChanged -= SerializedPropertyObject_onValueChanged;
            serializedPropertyObject.onValueChanged += SerializedPropertyObject_onValueChanged;
            // An initial read pushes the current value to listeners without waiting for a change.
            ReadValue();
        }

        public void ClearAllEventListeners()
        {
            // RemoveAllListeners drops only listeners added from code, not those set up in the
            // inspector.
            OnReadValueAsString.RemoveAllListeners();
            OnReadValueAsInt.RemoveAllListeners();
            OnReadValueAsFloat.RemoveAllListeners();
            OnReadValueAsDouble.RemoveAllListeners();
            OnReadValueAsBool.RemoveAllListeners();
            OnReadValueAsInverseBool.RemoveAllListeners();
        }

    }
}

/*
 * Base for components that bind to a member of the nearest parent ISerializedProperty component,
 * identified by the string path. Start calls Resolve, which finds that parent, records its
 * GameObject and, when path is set, hands over to the derived ResolveObject. The getters expose
 * path, bound object and reference object through IPropertyBehaviour. IsPathValid checks path
 * against the bound type's members and methods, resolving first if needed.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Entities.Helper;
using Serilog;
using Studio2.CustomInspector;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.UI
{
    public abstract class UIPropertyBehaviourBase : MonoBehaviour, IPropertyBehaviour
    {
        /// <summary>
        /// Compared by exact, case-sensitive name against members of the bound object's type.
        /// </summary>
        [ReadOnly] public string path;

        [Serializable]
        public enum PropertyType
        {
            String,
            Int,
            Float,
            Double,
            Bool,
            Texture2D,
            Color,
            Sprite,
            Guid,
        }

        public ISerializedProperty serializedPropertyObject;
        [SerializeField, ReadOnly] public GameObject referenceObject;
        public bool HasValidPath;

        private ILogger _logger;

        protected virtual void Awake()
        {
            _logger = Logger.GetLogger<UIPropertyBehaviourBase>().WithUnityContext(this);
        }

        protected virtual void Start()
        {
            Resolve();
        }

        [ContextMenu("Resolve")]
        public void Resolve()
        {
            // The search also covers inactive parents, so binding works before the hierarchy is
            // shown.
            serializedPropertyObject = transform.GetComponentInParentInactive<ISerializedProperty>();
            referenceObject = serializedPropertyObject?.gameObject;

            if (serializedPropertyObject == null)
            {
                if(Application.isPlaying)
                    _logger.Error("No parent with ISerializedProperty component found", transform);
                return;
            }
            // An empty path still records the bound object but skips member lookup.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            ResolveObject();
        }

        public bool IsPathValid()
        {
            if (serializedPropertyObject == null)
            {
                // Lets validity be checked before Start has run, for example from editor code.
                Resolve();
            }
            if (serializedPropertyObject == null)
            {
                return false;
            }
            // Public and non-public instance members and methods both count, so a name that
            // matches only a method is reported as valid.
            return serializedPropertyObject.GetType().GetAllMembersAndMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.Name == path);
        }

        public string GetPath()
        {
            return path;
        }

        public ISerializedProperty GetSerializedPropertyObject()
        {
            return serializedPropertyObject;
        }

        public GameObject GetReferenceObject()
        {
            return referenceObject;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        protected abstract void ResolveObject();

    }
}

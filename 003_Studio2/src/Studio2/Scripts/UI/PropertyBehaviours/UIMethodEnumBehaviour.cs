/*
 * Calls a method on the parent serialized-property object with an enum argument parsed from
 * strings. ResolveObject, run by the base Resolve, stores the first method whose name equals path.
 * SetEnumMethod parses value as a member of the type named by valueType and passes it as the
 * single argument.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Entities.Helper;
using Serilog;
using Studio2.CustomInspector;
using System;
using System.Reflection;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.UI
{
    public class UIMethodEnumBehaviour : UIPropertyBehaviourBase
    {
        public string value;
        public string valueType;
        [SerializeField, ReadOnly] public MethodInfo reflectedMethod;

        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<UIMethodEnumBehaviour>().WithUnityContext(this);
        }

        public void SetEnumMethod()
        {
            // Type.GetType needs an assembly-qualified name for types outside this assembly and
            // mscorlib. Enum.Parse throws if value is not a member name or number of that enum.
            Enum enumValue = (Enum)Enum.Parse(Type.GetType(valueType), value);
            reflectedMethod.Invoke(serializedPropertyObject, new object[] { enumValue });
        }

        protected override void ResolveObject()
        {
            foreach (var member in serializedPropertyObject.GetType().GetAllMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                MethodInfo methodInfo = member as MethodInfo;
                // The name comparison is exact, so with overloads the first one listed wins
                // regardless of parameters.
                if (methodInfo.Name == path)
                {
                    reflectedMethod = methodInfo;
                    break;
                }
            }
            // Nothing is bound when no method matches; the error is logged only in play mode to
            // keep edit-mode resolving quiet.
            if (reflectedMethod == null)
            {
                if(Application.isPlaying)
                    _logger.Error("No Method found with path:" + path,transform);
                return;
            }
        }
    }
}

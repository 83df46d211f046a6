/*
 * Declares the vocabulary of a dependency-injection system: a direction for walking the object
 * hierarchy, numeric keys for injectable services and values, and small attribute and override
 * contracts. The attribute interfaces expose keys as object, so a key need not be a
 * StudioInjectionKey. IDependencyInjectionOverride lets a type answer for chosen keys, saying
 * whether it overrides one and supplying the value.
 */
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    public enum HierarchyInjectionDirection
    {
        /// <summary>
        /// SELF is 0, so it is the default direction.
        /// </summary>
        SELF,
        CHILD,
        PARENT
    }

    public enum StudioInjectionKey
    {
        /// <summary>
        /// VAR_MAIN_WORLD is 10, while every other key runs without gaps from 5200 to 5217.
        /// </summary>
        VAR_MAIN_WORLD                     = 10,
        VAR_FIRMWARE_FOLDER_PATH           = 5200,
        ILoginAPI                          = 5201,
        IStudioSceneManager                = 5202,
        ILibraryAssetDownloader            = 5203,
        ISceneAssetDownloader              = 5204,
        IMotionLibraryManager              = 5205,
        ICommercialManager                 = 5206,
        IInfoManager                       = 5207,
        IInternetConnectivityManager       = 5208,
        IRemoteApiDeviceManager            = 5209,
        IIncidentManager                   = 5210,
        IMixPanelTrackingManager           = 5211,
        WorldAnimatorController            = 5212,
        DragAndDropManager                 = 5213,
        IInputPairingManager               = 5214,
        ISyncFrameworkManager              = 5215,
        DashboardAPI                       = 5216,
        TeamAPI                            = 5217,
    }

    public interface IHierarchyInjectableAttribute
    {
        HierarchyInjectionDirection GetDirection();
    }
    
    public interface IInjectAttribute
    {
        object KeyObject { get; }
    }
    
    public interface IInjectTargetAttribute
    {
        object KeyObject { get; }
    }
    
    public interface IChildPathInjectableAttribute
    {
        string GetPath();
    }
    
    public interface IScriptableObjectInitializer
    {
        object Scriptable { get; }
    }
    
    /// <summary>
    /// Keys are passed as object, so comparing them depends on the boxed value's own equality.
    /// </summary>
    public interface IDependencyInjectionOverride
    {
        object GetDependencyInjectionValue(object key);
        bool   OverridesDependencyInjectionForKey(object     key);
    }
}

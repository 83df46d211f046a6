using System;
using Entities.Components;
using Entities.Helper;
using UnityEngine;

/// <summary>
/// The scene's tooltip pictures (<see cref="Config"/>), e.g. how to measure each actor profile dimension.
/// </summary>
public class TooltipImageManager : MonoBehaviour
{
    [Serializable]
    public class TooltipImageConfig
    {
        public SerializedDictionary<ActorProfileHelper.Dimension, Sprite> ActorProfileDimensions = new SerializedDictionary<ActorProfileHelper.Dimension, Sprite>();
    }

    private static TooltipImageManager s_instance;

    [SerializeField] private TooltipImageConfig config = new TooltipImageConfig();

    public static TooltipImageConfig Config => s_instance != null ? s_instance.config : null;

    private void Awake()
    {
        s_instance = this;
    }
}

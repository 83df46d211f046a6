/*
 * Provides a frame clock that is created on first use and survives scene loads: the first read of
 * instance builds a GameObject holding the component, and Unity's per-frame Update then raises
 * onTick with the unscaled frame time.
 */
using System;
using EntityTypes;
using UnityEngine;

namespace Entities.Helper.Clock
{
    /// <summary>The frame clock of the player: ticks once per frame with the frame's real elapsed time.</summary>
    public class UnityClock : MonoBehaviour, IClock
    {
        private static UnityClock s_instance;

        public static UnityClock instance
        {
            get
            {
                if (s_instance == null)
                {
                    var clockObject = new GameObject(nameof(UnityClock));
                    // Keeps the clock object across scene loads, so subscribers stay attached
                    // after a scene change.
                    DontDestroyOnLoad(clockObject);
                    s_instance = clockObject.AddComponent<UnityClock>();
                }

                return s_instance;
            }
        }

        public event EventHandler<TimeLong> onTick;

        private void Update()
        {
            onTick?.Invoke(this, new TimeLong(Time.unscaledDeltaTime));
        }
    }
}

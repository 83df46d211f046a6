using System;
using Entities.Animation.Layers;
using Entities.Helper;
using EntityTypes;

namespace StudioRuntimes
{
    /// <summary>Re-runs a scene's layer filters over the parts of layers that edits changed.</summary>
    public interface IPostProcessController
    {
        /// <summary>Marks a part of a layer as changed (an empty range means the whole layer); with <paramref name="processNow"/> it is processed at once, else when playback pauses.</summary>
        void ChangeRequest(BaseLayer layer, TimeRangeLong range, bool processNow = true);

        /// <summary>Processes every layer of every clip of the scene over its whole range.</summary>
        void RestartAllLayers();

        /// <summary>Told the playback time; pending changes are processed while playback is paused.</summary>
        void CurrentTimeChanged(TimeLong time, bool isPlaying);

        /// <summary>Whether changed layer parts wait to be processed (until playback pauses).</summary>
        bool HasPendingChanges { get; }

        /// <summary>Raised when <see cref="HasPendingChanges"/> changes.</summary>
        event EventHandler onPendingChanged;
    }
}

using System;
using Entities;

namespace StudioRuntimes
{
    public class SceneElementFolderChangeArgs : EventArgs
    {
        public SceneElementFolderChangeArgs(StudioSceneFolderOperation operation, ISceneElement element, StudioFolder source, StudioFolder destination)
        {
            this.operation = operation;
            this.element = element;
            this.source = source;
            this.destination = destination;
        }

        public StudioSceneFolderOperation operation { get; }
        public ISceneElement element { get; }
        /// <summary>The folder the element was in, or null for the root.</summary>
        public StudioFolder source { get; }
        /// <summary>The folder the element is in now, or null for the root.</summary>
        public StudioFolder destination { get; }
    }
}

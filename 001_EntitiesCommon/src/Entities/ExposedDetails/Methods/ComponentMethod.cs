using System;
using Entities.Components;
using Entities.Helper;
using StudioRuntimes;

namespace Entities.ExposedDetails.Methods
{
    /// <summary>
    /// An action of a component shown in its details entry. It can run only while the component's entity belongs to the
    /// active scene's world.
    /// </summary>
    public class ComponentMethod
    {
        private readonly Action method;
        private IStudioScene activeScene;

        public ComponentMethod(Action method)
        {
            this.method = method;
            Name = StringUtils.ConvertEnumNameToDisplayName(method.Method.Name);
        }

        public string Name { get; }

        public bool CanInvoke => activeScene != null && method.Target is EntityComponent component && component.entity?.world == activeScene.world;

        public void UpdateActiveScene(IStudioScene scene)
        {
            activeScene = scene;
        }

        public void Invoke()
        {
            if (!CanInvoke)
            {
                throw new InvalidOperationException($"'{Name}' can only run on a component of the active scene.");
            }

            method();
        }
    }
}

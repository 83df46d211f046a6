/*
 * Writes a scene world to a file under the runtime's persistent data path, using the world's own
 * name as the file name.
 */
using Entities.Persistence;
using StudioRuntimes;
using StudioRuntimes.Managers;
using System.IO;
using Studio2.CustomInspector;
using Studio2.Scripts.DependencyInjection;

namespace Studio2.Scripts.Helpers
{
	public class WorldToFileHelper : InjectableMonoBehaviour
	{
		[StudioInject(StudioInjectionKey.IStudioSceneManager)]
		private readonly ISceneManager _sceneManager;

		[Button]
		public void SaveCurrentWorldToFile()
		{
			var world = _sceneManager.GetActiveIStudioScene().world;
			SaveToFile(world);
		}

		/// <summary>
		/// A null world falls back to the active scene's world. The file name is world.Name exactly
		/// as stored, with no extension added, or "exportedWorld.entities" when the name is empty.
		/// </summary>
		public void SaveToFile(World world)
		{
			if (world == null)
			{
				world = _sceneManager.GetActiveIStudioScene().world;
			}

			var persistentDataPath = StudioRuntimeUnity.persistentDataPath;
			string fileName = string.IsNullOrEmpty(world.Name) ? "exportedWorld.entities" : world.Name;

			Serializer.WorldSerializer.SaveWorldResource(Path.Combine(persistentDataPath, fileName), world);
		}
	}
}

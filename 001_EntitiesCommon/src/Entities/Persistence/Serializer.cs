using System.IO;
using Newtonsoft.Json;

namespace Entities.Persistence
{
    /// <summary>Saving and loading of the entity model.</summary>
    public static class Serializer
    {
        /// <summary>A world as a JSON resource file: entities with their components, clips with their curves.</summary>
        public static class WorldSerializer
        {
            private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.Indented,
                ObjectCreationHandling = ObjectCreationHandling.Auto
            };

            public static void SaveWorldResource(string path, World world)
            {
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);

                var temporaryPath = path + ".tmp";
                File.WriteAllText(temporaryPath, ToJson(world));
                File.Move(temporaryPath, path, true);
            }

            public static World LoadWorldResource(string path) => FromJson(File.ReadAllText(path));

            public static string ToJson(World world) => JsonConvert.SerializeObject(world, s_settings);

            public static World FromJson(string json) => JsonConvert.DeserializeObject<World>(json, s_settings);
        }
    }
}

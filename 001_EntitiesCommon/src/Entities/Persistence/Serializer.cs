/*
 * Saves and loads a World as indented JSON through one shared settings object, so text written by
 * ToJson reads back through FromJson the same way. Type names are stored only where they are
 * needed, and the binder rejects any named type outside World's assembly when reading. Saving
 * writes the whole text to a sibling file first, then moves it over the target.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Entities.Persistence
{
    /// <summary>Saving and loading of the entity model.</summary>
    public static class Serializer
    {
        /// <summary>A world as a JSON resource file: entities with their components, clips with their curves.</summary>
        public static class WorldSerializer
        {
            /// <summary>
            /// TypeNameHandling.Auto writes a type name only where an object's runtime type differs
            /// from its declared type, such as a component held through its base type.
            /// </summary>
            private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new ModelTypeBinder(),
                Formatting = Formatting.Indented,
                ObjectCreationHandling = ObjectCreationHandling.Auto
            };

            private sealed class ModelTypeBinder : ISerializationBinder
            {
                private static readonly DefaultSerializationBinder s_default = new DefaultSerializationBinder();

                public Type BindToType(string assemblyName, string typeName)
                {
                    var modelAssembly = typeof(World).Assembly;
                    // Rejects a foreign assembly name before the default binder resolves it; a
                    // name with no assembly passes on to the check below.
                    if (assemblyName != null && new AssemblyName(assemblyName).Name != modelAssembly.GetName().Name)
                        throw new JsonSerializationException($"Type '{typeName}' is not part of the entity model.");
                    var type = s_default.BindToType(assemblyName, typeName);
                    // Also covers names without an assembly, which the default binder may resolve
                    // to a type elsewhere.
                    if (type.Assembly != modelAssembly)
                        throw new JsonSerializationException($"Type '{typeName}' is not part of the entity model.");
                    return type;
                }

                public void BindToName(Type serializedType, out string assemblyName, out string typeName) =>
                    s_default.BindToName(serializedType, out assemblyName, out typeName);
            }

            public static void SaveWorldResource(string path, World world)
            {
                var directory = Path.GetDirectoryName(path);
                // A bare file name gives an empty directory, so nothing is created and the file
                // lands in the current directory.
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);

                // The target is replaced only once the full JSON is on disk, so a failed write
                // leaves the previous file intact.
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

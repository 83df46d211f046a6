/*
 * Keeps settings as one flat, case-insensitive map from colon-joined key paths to JSON values,
 * built up from files. AddFile parses a file with comments allowed and flattens it into a copy of
 * the current map, so its leaves overwrite earlier ones, then swaps the copy in under a lock.
 * GetValue reads the current map without locking and converts the stored token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvorix.Configuration
{
    /// <summary>
    /// The program's settings: JSON files added in order, a value in a later file overrides the same key of an earlier one.
    /// </summary>
    public sealed class SettingsManager : ISettings
    {
        private static readonly object s_lock = new object();
        private static readonly SettingsManager s_current = new SettingsManager();

        private Dictionary<string, JToken> _values = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

        public static ISettings Current => s_current;

        private SettingsManager()
        {
        }

        /// <summary>
        /// Adds a JSON settings file on top of those added before. A missing optional file is skipped; a missing required
        /// file throws.
        /// </summary>
        public static void AddFile(string path, bool optional)
        {
            if (!File.Exists(path))
            {
                if (optional)
                    return;

                throw new FileNotFoundException("Settings file not found", path);
            }

            JObject root;
            using (var reader = new JsonTextReader(File.OpenText(path)))
                root = JObject.Load(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });

            lock (s_lock)
            {
                // Writers copy the map and then replace it, so a reader sees either the whole old
                // map or the whole new one, never a half-filled one.
                var values = new Dictionary<string, JToken>(s_current._values, StringComparer.OrdinalIgnoreCase);
                Flatten(root, null, values);
                s_current._values = values;
            }
        }

        public T GetValue<T>(string key, T defaultValue = default)
        {
            // Dots become colons, so "A.B" and "A:B" name the same setting; a stored JSON null
            // counts as absent.
            if (string.IsNullOrEmpty(key) || !_values.TryGetValue(NormalizeKey(key), out var token) || token.Type == JTokenType.Null)
                return defaultValue;

            try
            {
                return token.ToObject<T>();
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is ArgumentException)
            {
                return defaultValue;
            }
        }

        private static void Flatten(JToken token, string key, Dictionary<string, JToken> values)
        {
            if (token is JObject obj)
            {
                foreach (var property in obj.Properties())
                    Flatten(property.Value, key == null ? property.Name : key + ":" + property.Name, values);
                return;
            }

            // A later plain value under a name does not remove the keys nested under that name by
            // earlier files.
            values[NormalizeKey(key)] = token.DeepClone();
        }

        private static string NormalizeKey(string key)
        {
            return key.Replace('.', ':');
        }
    }
}

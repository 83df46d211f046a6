using System;
using System.ComponentModel;
using System.Reflection;

namespace Entities.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value's [Description] text, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? name;
        }

        /// <summary>
        /// Finds the member of <typeparamref name="T"/> whose description (see <see cref="GetDescription"/>) is
        /// <paramref name="description"/>.
        /// </summary>
        public static bool TryGetEnumFromDescription<T>(string description, out T result) where T : struct, Enum
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (value.GetDescription() == description)
                {
                    result = value;
                    return true;
                }
            }
            result = default;
            return false;
        }
    }
}

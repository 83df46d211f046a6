/*
 * Wraps a non-empty string in a typed identifier. Equality and hashing combine the runtime type
 * with the string, so a TeamId and a UserId with the same text are different keys. The nested JSON
 * converter reads and writes the bare string, and the type converter turns a string into an
 * instance of the concrete type, which is what lets these ids work as JSON dictionary keys. Both
 * converters build instances through Create, which turns null or empty text into null instead of
 * reaching the throwing constructor.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;

namespace GarmeDor.models.ValueObjects
{
    /// <summary>
    /// An identifier that the backend sends as a plain string. It is written to JSON as that string, works as a
    /// dictionary key (also as a JSON dictionary key) and compares by value.
    /// </summary>
    [JsonConverter(typeof(StringValueObjectJsonConverter))]
    [TypeConverter(typeof(StringValueObjectTypeConverter))]
    public abstract class StringValueObject : IEquatable<StringValueObject>
    {
        public string Value { get; }

        protected StringValueObject(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException($"{GetType().Name} needs a value", nameof(value));
            }
            Value = value;
        }

        public bool Equals(StringValueObject other)
        {
            return other is not null && other.GetType() == GetType() && other.Value == Value;
        }

        public override bool Equals(object obj) => Equals(obj as StringValueObject);

        public override int GetHashCode() => HashCode.Combine(GetType(), Value);

        public override string ToString() => Value;

        /// <summary>
        /// Checks for null on the left first, so null == null is true and null == id is false,
        /// without a NullReferenceException.
        /// </summary>
        public static bool operator ==(StringValueObject a, StringValueObject b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(StringValueObject a, StringValueObject b) => !(a == b);

        private static StringValueObject Create(Type type, string value)
        {
            // Activator needs a public constructor that takes one string, and each subclass here
            // has one; for null or empty text, Create returns null before any constructor runs.
            return string.IsNullOrEmpty(value) ? null : (StringValueObject)Activator.CreateInstance(type, value);
        }

        public class StringValueObjectJsonConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(StringValueObject).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // The invariant-culture Convert.ToString also accepts a numeric token: 42 in the
                // JSON becomes the id "42".
                return reader.TokenType == JsonToken.Null ? null : Create(objectType, Convert.ToString(reader.Value, CultureInfo.InvariantCulture));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(((StringValueObject)value).Value);
            }
        }

        public class StringValueObjectTypeConverter : TypeConverter
        {
            private readonly Type _type;

            /// <summary>
            /// TypeDescriptor passes the concrete type to this constructor when the attribute sits
            /// on a base class, so Create builds the right subclass.
            /// </summary>
            public StringValueObjectTypeConverter(Type type)
            {
                _type = type;
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => Create(_type, (string)value);

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string);

            /// <summary>
            /// A null value converts to null rather than throwing.
            /// </summary>
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) => ((StringValueObject)value)?.Value;
        }
    }
}

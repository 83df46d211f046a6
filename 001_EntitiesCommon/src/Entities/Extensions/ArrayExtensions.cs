using System;
using System.Collections.Generic;
using System.Linq;

namespace Entities.Extensions
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// The array's items as <typeparamref name="T"/>; enum values may be read as their underlying number type.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this Array array) => array.Cast<T>();
    }
}

/*
 * Steps an enum value to the next declared one, wrapping from the last back to the first. The
 * public static GetNextEnumItem rebuilds the name and value lists on every call, while
 * EnumValuesIterator builds them once in its constructor. Both hand off to the private overload,
 * which does the lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Extensions;
using GarmeDor.models;
using StudioRuntimes.Utilities;
using UnityEngine.Events;

namespace Studio2.Scripts.Utilities
{
    public static class CodeUtilities
    {
        /// <summary>
        /// True when item equals any option under Contains' default equality; an empty options
        /// array gives false.
        /// </summary>
        public static bool IsOneOf<T>(this T item, params T[] options) => options.Contains(item);

        /// <summary>
        /// Class for iterating through a Enum Sequentially.
        /// Preparers the list of values upon initialization, thus intended
        /// to be used repeatedly instead of a one-time use function.
        /// </summary>
        /// <typeparam name="TEnumType"></typeparam>
        public class EnumValuesIterator<TEnumType> where TEnumType: Enum
        {
            private readonly List<string> enumNamesList;
            private readonly List<int> enumValuesList;
            
            public EnumValuesIterator()
            {
                enumNamesList = Enum.GetNames(typeof(TEnumType)).ToList();
                // GetNames and GetValues return entries in the same order, so an index in one list
                // points at the matching entry in the other.
                enumValuesList = Enum.GetValues(typeof(TEnumType)).ToEnumerable<int>().ToList();
            }

            public TEnumType GetNextEnumItem(TEnumType enumItem)
            {
                return CodeUtilities.GetNextEnumItem(enumNamesList, enumValuesList, enumItem);
            }
        }
        
        public static TEnumType GetNextEnumItem<TEnumType>(TEnumType enumItem) where TEnumType: Enum
        {
            var enumNamesList = Enum.GetNames(typeof(TEnumType)).ToList();
            var enumValuesList = Enum.GetValues(typeof(TEnumType)).ToEnumerable<int>().ToList();
            return GetNextEnumItem(enumNamesList, enumValuesList, enumItem);
        }

        private static TEnumType GetNextEnumItem<TEnumType>(List<string> enumNamesList, List<int> enumValuesList, TEnumType enumItem) where TEnumType: Enum
        {
            string itemName = Enum.GetName(typeof(TEnumType), enumItem);
            // A value with no declared name, such as a combined flag, makes GetName return null,
            // so it is returned unchanged.
            if (!enumNamesList.Contains(itemName))
            {
                return enumItem;
            }

            int curIndex = enumNamesList.IndexOf(itemName);
            // Example: with A=0, B=1 and C=2, C sits at index 2, which equals Count-1, so A is
            // returned; B at index 1 returns C.
            return curIndex == (enumValuesList.Count - 1) ?
                (TEnumType)(object)enumValuesList[0] :
                (TEnumType)(object)enumValuesList[curIndex + 1];
        }
    }
}

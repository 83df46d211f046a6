/*
 * Marks enum members as core user actions and provides an extension method that reads that mark
 * from an enum value through reflection.
 */
using System;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    public class CoreUserActionAttribute : Attribute
    {
        public bool IsCoreUserAction { get; } = true;
    }

    public static class CoreUserActionAttributeHelper
    {
        public static bool IsCoreUserAction(this Enum value)
        {
            Type type = value.GetType();
            string name = Enum.GetName(type, value);
            // Returns false for values with no defined name, such as combined or undefined
            // numbers, and for members without the attribute.
            return name != null
                && type.GetField(name) is var field
                && field != null
                && Attribute.GetCustomAttribute(field, typeof(CoreUserActionAttribute)) is CoreUserActionAttribute attribute
                && attribute != null
                && attribute.IsCoreUserAction;
        }
    }
}

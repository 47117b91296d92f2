/*
 * Reads the DescriptionAttribute attached to an enum member, returning null when the member has
 * none.
 */
using System;
using System.Linq;

namespace com.evritra.writeanywhere.Settings
{
    public static class EnumExtensions
    {
        private static TAttribute GetAttribute<TAttribute>(this Enum value)
            where TAttribute : Attribute
        {
            var type = value.GetType();
            var name = Enum.GetName(type, value);
            // Finds the field behind the member by name. The value must equal a declared member,
            // because GetName returns null for any other value.
            return type.GetField(name)
                .GetCustomAttributes(false)
                .OfType<TAttribute>()
                .SingleOrDefault();
        }

        public static string GetDescription(this Enum value)
        {
            var attribute = value.GetAttribute<System.ComponentModel.DescriptionAttribute>();
            return attribute == null ? null : attribute.Description;
        }
    }
}

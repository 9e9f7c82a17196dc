using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace accelerlib
{
    public static class EnumHelper
    {
        /// <summary>
        /// The [Description] of the member, else its name. Aliases share a value, so every member
        /// with this value is looked at and the first description found wins.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null)
                return "";
            var fields = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => Equals(f.GetValue(null), value));
            return fields.Select(f => f.GetCustomAttribute<DescriptionAttribute>()?.Description).FirstOrDefault(d => d != null)
                ?? value.ToString();
        }

        /// <summary>
        /// The member of T whose description, else name, equals the text; default(T) when none does.
        /// </summary>
        public static T GetEnumName<T>(this string text) where T : struct, Enum
        {
            foreach (T item in Enum.GetValues<T>())
            {
                if (item.GetDescription() == text)
                    return item;
            }
            return Enum.TryParse(text, out T value) ? value : default;
        }
    }
}

/*
 * Copies an object's public properties into a new ExpandoObject and returns it. One variant
 * prefixes each property name with a tag; the other copies the names as they are and adds one
 * extra entry.
 */
using System.Dynamic;
using System.Collections.Generic;

namespace accelerlib.Extension
{
    public static class ObjectExtension
    {
        /// <summary>
        /// 給原本的成員加上tag
        /// </summary>
        public static object AddPropertyTag(this object obj, string tag)
        {
            var dict = (IDictionary<string, object>)(new ExpandoObject());

            foreach (var prop in obj.GetType().GetProperties())
            {
                // Each key is the tag plus the original name, so the tag "p_" turns Name into
                // p_Name. Values are read once, so later changes to obj are not reflected.
                dict[tag + prop.Name] = prop.GetValue(obj);
            }
            return dict;
        }

        /// <summary>
        /// 新增屬性名稱和對應的值
        /// </summary>
        public static object AddProperty(this object obj, string propertyName, object propertyValue)
        {
            var dict = (IDictionary<string, object>)(new ExpandoObject());

            foreach (var prop in obj.GetType().GetProperties())
            {
                dict[prop.Name] = prop.GetValue(obj);
            }
            // This is written after the copy, so a propertyName matching an existing property
            // overwrites its copied value.
            dict[propertyName] = propertyValue;
            return dict;
        }
    }
}

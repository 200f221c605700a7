using System;
using System.Collections.Generic;
using System.Reflection;

namespace NorraTix.Diagnostics
{
    /// <summary>
    /// Marks a method that checks the library's reflected method handles.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class MethodValidationAttribute : Attribute
    {
    }

    /// <summary>
    /// Finds static MethodInfo fields whose lookup resolved to null.
    /// </summary>
    internal static class MethodFieldChecker
    {
        /// <summary>
        /// Returns the names of the type's static MethodInfo fields that hold null, separated by
        /// ", ", or null when every field is set.
        /// </summary>
        public static string ReportNullMethodFields(Type type)
        {
            List<string> names = new List<string>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(MethodInfo) && field.GetValue(null) == null)
                    names.Add(field.Name);
            }

            return names.Count == 0 ? null : string.Join(", ", names.ToArray());
        }
    }
}

/*
 * Reflection helpers for a type's short name, its nullability and its attributes, where attribute
 * lookups include base classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleRio;

public static class TypeExtensions
{
    public static string GetRequestName(this Type type)
    {
        var fullName = type.FullName;
        // Text after the last dot is kept and the nested-type '+' becomes '.', so A.B.Outer+Inner
        // yields Outer.Inner.
        var requestNameLastIndex = fullName.LastIndexOf(".") + 1;
        return fullName.Substring(requestNameLastIndex, fullName.Length - requestNameLastIndex).Replace("+", ".");
    }

    public static bool IsNullable(this Type type)
    {
        if (!type.IsValueType)
        {
            return true; // ref-type
        }

        if (Nullable.GetUnderlyingType(type) != null)
        {
            return true; // Nullable<T>
        }

        return false; // value-type
    }

    public static T GetAttribute<T>(this Type type) where T : Attribute
    {
        return type.GetAttributes<T>().FirstOrDefault();
    }

    public static bool HasAttribute<T>(this Type type) where T : Attribute
    {
        return type.GetAttributes<T>().Any();
    }

    public static IEnumerable<T> GetAttributes<T>(this Type type) where T : Attribute
    {
        // inherit is true, so an inheritable attribute on a base class also counts; GetAttribute
        // returns null when none is found.
        return type.GetCustomAttributes(typeof(T), true).Cast<T>();
    }
}

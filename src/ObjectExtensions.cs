/*
 * General object helpers: null checks, wrapping a value as a sequence, and reflection access to
 * fields, properties and attributes by name. ForEachProperty walks an object graph through public
 * instance properties and hands each property of a chosen type to a callback as a
 * PropertyInteractor, so the callback can read or overwrite the value in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DalleRio
{
    public static class ObjectExtensions
    {
        public static bool IsNull(this object? obj)
        {
            // A boxed Nullable without a value arrives as null, so it counts as null here;
            // non-nullable value types never do.
            return obj==null;
        }

        public static bool IsNotNull(this object? obj)
        {
            return !obj.IsNull();
        }

        public static void ThrowIfNull(this object? obj, string propertyName)
        {
            if (obj.IsNull())
                throw new ArgumentNullException(propertyName, $"Property `{propertyName}` can not be null.");
        }

        public static TOut? NotNullAs<TIn, TOut>(
            this TIn? obj,
            Func<TIn, TOut?> func)
        {
            return obj.NotNullAs(func, default(TOut));
        }

        public static TOut? NotNullAs<TIn, TOut>(
            this TIn? obj,
            Func<TIn, TOut?> func,
            TOut? defaultValue)
        {
            // func only runs on a non-null value; otherwise defaultValue is returned without
            // calling func.
            return obj.IsNotNull() ? func(obj!) : defaultValue;
        }

        public static IEnumerable<T> AsList<T>(
            this T? obj)
        {
            if (!obj.IsNull())
            {
                return new List<T>
                {
                    obj!
                };
            }

            return Enumerable.Empty<T>();
        }

        public static object GetPrivateField(this object target, string fieldName)
        {
            return target.GetPrivateField<object>(fieldName);
        }

        public static TResult GetPrivateField<TResult>(
            this object target,
            string fieldName)
        {
            var type = target.GetType();
            // Only non-public instance fields visible on the runtime type are searched; a private
            // field declared only on a base class is not found and leads to the ArgumentException
            // below.
            var fieldInfo = type.GetField(
                fieldName,
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (fieldInfo.IsNull())
                throw new ArgumentException(
                    $"The field '{fieldName}' does not exist on type '{type.Name}'");

            // The value is cast to TResult, so a mismatched type throws InvalidCastException.
            return (TResult) fieldInfo!.GetValue(target)!;
        }

        public static TValue? GetPrivatePropertyValue<T, TValue>(this T target, string propertyName)
        {
            // A property that doesn't exist makes the null-conditional call yield null, so the
            // method returns default instead of throwing.
            var result =
                target!.GetType()
                    .GetProperty(
                        propertyName,
                        BindingFlags.NonPublic |
                        BindingFlags.Instance |
                        BindingFlags.FlattenHierarchy)
                    ?.GetValue(target);

            return result == null ? default : (TValue) result;
        }

        public static TValue? GetPropertyValue<T, TValue>(this T target, string propertyName)
        {
            var result =
                target!.GetType()
                    .GetProperty(
                        propertyName,
                        BindingFlags.Public |
                        BindingFlags.Instance |
                        BindingFlags.FlattenHierarchy)
                    ?.GetValue(target);

            return result == null ? default : (TValue) result;
        }

        public static void SetPropertyValue<T, TValue>(this T target, string propertyName, TValue value)
        {
            // A missing property name is silently ignored.
            target!.GetType()
                .GetProperty(
                    propertyName,
                    BindingFlags.Public |
                    BindingFlags.Instance |
                    BindingFlags.FlattenHierarchy)
                ?.SetValue(target, value);
        }

        public static void SetPropertyValueAsNull<T>(this T target, string propertyName)
        {
            target!.GetType()
                .GetProperty(
                    propertyName,
                    BindingFlags.Public |
                    BindingFlags.Instance |
                    BindingFlags.FlattenHierarchy)
                ?.SetValue(target, null);
        }

        public static void ForEachProperty<T>(this object? obj, Action<PropertyInteractor<T>> action,
            bool recursive = true)
        {
            obj.ForEachProperty(action, recursive, new HashSet<object>(ReferenceEqualityComparer.Instance));
        }

        private static void ForEachProperty<T>(this object? obj, Action<PropertyInteractor<T>> action,
            bool recursive, HashSet<object> ancestors)
        {
            // An object that already lies on the path from the root is not walked again, so a
            // child that refers back to its parent ends the branch.
            if (obj.IsNull() || !ancestors.Add(obj!))
                return;

            // A collection itself is not inspected; each of its items is walked instead, so
            // properties such as Count never reach the action.
            if (obj is ICollection)
                foreach (var item in (ICollection) obj!)
                    item.ForEachProperty(action, recursive, ancestors);
            else
                foreach (var property in obj!.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // A property of type T or of a type assignable to T gets an interactor. With T
                    // = string, a string Name and an Address object holding a string Street, the
                    // action sees Name, then Street while recursing.
                    if (property.PropertyType == typeof(T) || typeof(T).IsAssignableFrom(property.PropertyType))
                        action(new PropertyInteractor<T>(obj, property));

                    // The value is read after the action ran, so recursion follows whatever the
                    // action set; a null value ends that branch at the null check above.
                    if (recursive && property.PropertyType.IsClass && property.PropertyType != typeof(string))
                        property.GetValue(obj).ForEachProperty(action, recursive, ancestors);
                }

            ancestors.Remove(obj!);
        }

        public static IEnumerable<T> GetCustomAttributes<T>(this MemberInfo memberInfo, bool inherit = false)
            where T : Attribute
        {
            return Attribute.GetCustomAttributes(memberInfo, typeof(T), inherit).Cast<T>();
        }

        public static IEnumerable<T> GetAttributes<T>(this object? obj, bool inherit = false) where T : Attribute
        {
            // Attributes come from the runtime type of obj, not its static type; a null obj makes
            // GetType throw.
            return obj!.GetType().GetCustomAttributes(typeof(T), inherit).Cast<T>();
        }

        public static bool HasAttribute<T>(this object? obj, bool inherit = false) where T : Attribute
        {
            return obj.GetAttributes<T>(inherit).Any();
        }

        public static TResult? As<T, TResult>(this T? obj, Func<T, TResult?> func)
        {
            // func is called even when obj is null.
            return func(obj!);
        }
    }

    /// <summary>
    /// Binds one property to the object that owns it, so ForEachProperty callbacks can read and
    /// write it without reflection code of their own.
    /// </summary>
    public class PropertyInteractor<T>
    {
        private readonly object? _obj;
        private readonly PropertyInfo _propertyInfo;

        public PropertyInteractor(object? obj, PropertyInfo propertyInfo)
        {
            _obj = obj;
            _propertyInfo = propertyInfo;
        }

        public T GetValue()
        {
            return (T) _propertyInfo.GetValue(_obj, null)!;
        }

        public void SetValue(T value)
        {
            _propertyInfo.SetValue(_obj, value);
        }
    }
}

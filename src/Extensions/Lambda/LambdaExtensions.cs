/*
 * Sets or gets the property named by a member lambda such as x => x.Name on a target, through
 * reflection.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace DalleRio.Extensions.Lambda
{
    public static class LambdaExtensions
    {
        public static void SetPropertyValue<T, TValue>(this T target, Expression<Func<T, TValue>> memberLamda, TValue value)
        {
            // A body that is not member access, or one that names a field, leaves the target
            // unchanged.
            if (memberLamda.Body is MemberExpression expression) (expression.Member as PropertyInfo)?.SetValue(target, value);
        }

        public static TValue GetPropertyValue<T, TValue>(this T target, Expression<Func<T, TValue>> memberLamda)
        {
            if (memberLamda.Body is MemberExpression expression) return (TValue)(expression.Member as PropertyInfo)?.GetValue(target);
            return default;
        }
    }
}

/*
 * Fluent helpers that run an action on a value only when a condition holds, then return the value
 * so a call chain can continue.
 */
using System;

namespace DalleRio
{
    public static class IfExtensions
    {
        public static T If<T, TResult>(this T target, bool boolean, Func<T, TResult> action)
        {
            if (boolean)
                action(target);

            return target;
        }

        public static T If<T, TResult>(this T target, Func<bool> func, Func<T, TResult> action)
        {
            if (func())
                action(target);

            return target;
        }

        public static T If<T, TResult>(this T target, Func<T, bool> func, Func<T, TResult> action)
        {
            if (func(target))
                action(target);

            return target;
        }

        /// <summary>
        /// Only this overload returns the action's result in place of the target, so here the
        /// action may build a new value.
        /// </summary>
        public static T If<T>(this T target, Func<T, bool> func, Func<T, T> action)
        {
            if (func(target))
                return action(target);

            return target;
        }
    }
}

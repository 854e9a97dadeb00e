/*
 * Extends nullable Guid with checks that count both null and Guid.Empty as having no value.
 */
using System;

namespace DalleRio
{
    public static class GuidExtensions
    {
        public static bool IsNullOrEmpty(this Guid? guid)
        {
            return guid == null || guid == Guid.Empty;
        }

        public static bool IsNotNullOrEmpty(this Guid? guid)
        {
            return !IsNullOrEmpty(guid);
        }
    }
}

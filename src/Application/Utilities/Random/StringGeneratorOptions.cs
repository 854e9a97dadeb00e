using System;

namespace DalleRio.Application.Utilities.Random
{
    /// <summary>
    /// None (0) is replaced by the generator's default options.
    /// </summary>
    [Flags]
    public enum StringGeneratorOptions
    {
        CanContainUpperCase = 1,
        MustContainUpperCase = 2,
        CanContainLowerCase = 4,
        MustContainLowerCase = 8,
        CanContainDigits = 16,
        MustContainDigits = 32,
        CanContainNonAlphanumeric = 64,
        MustContainNonAlphanumeric = 128
    }
}

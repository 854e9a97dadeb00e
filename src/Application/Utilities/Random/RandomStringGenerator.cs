/*
 * Builds random strings from up to four character sets chosen by option flags. Each Can or Must
 * flag adds its set to the pool. Each Must flag also inserts one character from its set. Pool
 * characters are then inserted at random positions until the string is long enough and has enough
 * distinct characters. Options of zero fall back to DefaultOptions, which requires all four sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleRio.Application.Utilities.Random
{
    /// <summary>
    /// Holds no instance state; every call builds its own lists and CryptoRandom.
    /// </summary>
    [Binding(typeof(IRandomStringGenerator), Lifetime = Microsoft.Extensions.DependencyInjection.ServiceLifetime.Singleton)]
    public class RandomStringGenerator : IRandomStringGenerator
    {
        public static StringGeneratorOptions DefaultOptions { get; } =
            StringGeneratorOptions.MustContainLowerCase |
            StringGeneratorOptions.MustContainUpperCase |
            StringGeneratorOptions.MustContainDigits |
            StringGeneratorOptions.MustContainNonAlphanumeric;

        /// <summary>
        /// The index order matters: 0 is upper case, 1 lower case, 2 digits and 3 symbols, matching
        /// the flag checks below; with all four sets the pool has 66 characters.
        /// </summary>
        private static readonly string[] _characters = new[]
        {
            "ABCDEFGHJKLMNOPQRSTUVWXYZ", // Characters excluding I.
            "abcdefghijkmnopqrstuvwxyz", // Characters excluding l.
            "0123456789",
            "!@$?_-"
        };

        private const int DefaultMinimumLength = 16;
        private const int DefaultRequiredUniqueCharacters = 8;

        public string Generate()
        {
            return Generate(DefaultMinimumLength, DefaultRequiredUniqueCharacters, DefaultOptions);
        }

        public string Generate(StringGeneratorOptions stringGeneratorOptions)
        {
            return Generate(DefaultMinimumLength, DefaultRequiredUniqueCharacters, stringGeneratorOptions);
        }

        public string Generate(int minimumLength, int requiredUniqueCharacters)
        {
            return Generate(minimumLength, requiredUniqueCharacters, DefaultOptions);
        }

        public string Generate(int minimumLength, int requiredUniqueCharacters, StringGeneratorOptions stringGeneratorOptions)
        {
            // The enum's zero value, meaning no flags, selects DefaultOptions.
            if (stringGeneratorOptions == default)
            {
                stringGeneratorOptions = DefaultOptions;
            }

            // This pool supplies the filler characters; a Can flag adds its set here without
            // forcing one of its characters into the result.
            var generatorList = new List<char>();

            if (stringGeneratorOptions.HasFlag(StringGeneratorOptions.CanContainUpperCase) ||
                stringGeneratorOptions.HasFlag(StringGeneratorOptions.MustContainUpperCase))
            {
                generatorList.AddRange(_characters[0]);
            }

            if (stringGeneratorOptions.HasFlag(StringGeneratorOptions.CanContainLowerCase) ||
                stringGeneratorOptions.HasFlag(StringGeneratorOptions.MustContainLowerCase))
            {
                generatorList.AddRange(_characters[1]);
            }

            if (stringGeneratorOptions.HasFlag(StringGeneratorOptions.CanContainDigits) ||
                stringGeneratorOptions.HasFlag(StringGeneratorOptions.MustContainDigits))
            {
                generatorList.AddRange(_characters[2]);
            }

            if (stringGeneratorOptions.HasFlag(StringGeneratorOptions.CanContainNonAlphanumeric) ||
                stringGeneratorOptions.HasFlag(StringGeneratorOptions.MustContainNonAlphanumeric))
            {
                generatorList.AddRange(_characters[3]);
            }

            var cryptoRandom = new CryptoRandom();
            var result = new List<char>();

            // Required characters count toward the length and uniqueness targets below.
            if (stringGeneratorOptions.HasFlag(StringGeneratorOptions.MustContainUpperCase))
            {
                result.Insert(cryptoRandom.Next(0, result.Count), _characters[0][cryptoRandom.Next(0, _characters[0].Length)]);
            }

            if (stringGeneratorOptions.HasFlag(StringGeneratorOptions.MustContainLowerCase))
            {
                result.Insert(cryptoRandom.Next(0, result.Count), _characters[1][cryptoRandom.Next(0, _characters[1].Length)]);
            }

            if (stringGeneratorOptions.HasFlag(StringGeneratorOptions.MustContainDigits))
            {
                result.Insert(cryptoRandom.Next(0, result.Count), _characters[2][cryptoRandom.Next(0, _characters[2].Length)]);
            }

            if (stringGeneratorOptions.HasFlag(StringGeneratorOptions.MustContainNonAlphanumeric))
            {
                result.Insert(cryptoRandom.Next(0, result.Count), _characters[3][cryptoRandom.Next(0, _characters[3].Length)]);
            }

            // Fills the generated password to the minimum required length.
            // Also adds more characters to the password to meet the required amount of unique characters.
            for (int i = result.Count; i < minimumLength || result.Distinct().Count() < requiredUniqueCharacters; i++)
            {
                // Each pass adds one character, so i tracks the count: with the defaults, the four
                // required characters plus 12 passes reach length 16, and passes continue past
                // that only while fewer than 8 characters are distinct. requiredUniqueCharacters
                // must not exceed the pool size, or the loop never ends; digits alone offer 10.
                result.Insert(cryptoRandom.Next(0, result.Count), generatorList[cryptoRandom.Next(0, generatorList.Count)]);
            }

            return new string(result.ToArray());
        }
    }
}

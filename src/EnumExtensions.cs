using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace DalleRio;

public static class EnumExtensions
{
    public static string ToDescription(this Enum enumValue)
    {
        return enumValue.GetAttributeOfType<DescriptionAttribute>()?.Description ?? enumValue.ToString();
    }

    public static string GetDisplayName(this Enum enumValue)
    {
        return enumValue.GetAttributeOfType<DisplayAttribute>()?.Name ?? enumValue.ToString();
    }

    public static T GetAttributeOfType<T>(this Enum enumValue) where T : Attribute
    {
        // Takes the first member with the value's name. A combination of flags, or a value with no
        // name, has no such member and throws.
        object[] customAttributes = enumValue.GetType().GetMember(enumValue.ToString())[0].GetCustomAttributes(typeof(T), inherit: false);
        if (!customAttributes.Any())
        {
            return null;
        }

        return (T)customAttributes[0];
    }

    public static bool IsAnyOf<TEnum>(this TEnum @enum, params TEnum[] enums) where TEnum : struct
    {
        return enums.Any(i => @enum.Equals(i));
    }

    /// <summary>
    /// Gives an empty string when the attribute is missing.
    /// </summary>
    public static string GetStringValue(this Enum enumValue)
    {
        return enumValue.GetAttributeOfType<StringValueAttribute>()?.Value ?? string.Empty;
    }

    /// <summary>
    /// Throws on null or on text that names no member; names are matched without regard to case.
    /// </summary>
    public static TEnum ToEnum<TEnum>(this string value) where TEnum : struct
    {
        return Enum.Parse<TEnum>(value, ignoreCase: true);
    }

    public static string Dashify(this Enum e)
    {
        return e.ToString().Dashify();
    }

    /// <summary>
    /// Lower-cases the first character and puts a dash before each later upper-case character. A
    /// space becomes a dash, so "Dalle Rio" gives "dalle--rio". Digits count as upper case because
    /// ToUpper leaves them unchanged.
    /// </summary>
    public static string Dashify(this string s)
    {
        var result = string.Empty;
        foreach (var ch in s.Trim())
        {
            var item = ch.ToString().Trim();

            if (result == string.Empty)
            {
                result = item.ToLower();
            }
            else
            {
                if (item.IsNullOrWhiteSpace())
                {
                    result += "-";
                }

                else if (item.ToUpper() == item)
                {
                    result += "-" + item.ToLower();
                }

                else
                {
                    result += item;
                }
            }
        }

        return result;
    }

    public static string Undashify(this Enum e)
    {
        return e.ToString().Undashify();
    }

    /// <summary>
    /// Upper-cases the first character and every character after a dash or space, and drops the
    /// separators: "dalle-rio" gives "DalleRio". Only the first character of the result is forced
    /// to upper case, so a dash there is kept.
    /// </summary>
    public static string Undashify(this string s)
    {
        var result = string.Empty;

        var previousWasNullOrWhiteSpace = false;
            
        foreach (var ch in s.Trim())
        {
            var item = ch.ToString();

            if (result == string.Empty || previousWasNullOrWhiteSpace)
            {
                result += item.ToUpper();
                previousWasNullOrWhiteSpace = false;

            }
            else if (item == "-" || string.IsNullOrWhiteSpace(item))
            {
                previousWasNullOrWhiteSpace = true;
                continue;
            }

            else
            {
                result += item;
            }
        }

        return result;
    }

    public static string GetFullyQualifiedName(this Enum enumValue)
    {
        var type = enumValue.GetType();
        return $"{type.Namespace}.{type.Name}.{Enum.GetName(type, enumValue)}";
    }
}

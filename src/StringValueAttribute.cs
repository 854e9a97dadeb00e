/*
 * Attribute for any code element that carries one string fixed by its constructor.
 */
using System;

namespace DalleRio;

[AttributeUsage(AttributeTargets.All)]
public sealed class StringValueAttribute : Attribute
{
    public string Value { get; }

    public StringValueAttribute(string value)
    {
        Value = value;
    }
}

/*
 * Maps nullable bools to a default and offers fluent Or and And; the Func overloads call the
 * predicate only when the first value leaves the result open.
 */
using System;

namespace DalleRio;

public static class BooleanExtensions
{
	public static bool NullAsFalse(this bool? value)
	{
		return value.GetValueOrDefault();
	}

	public static bool NullAsTrue(this bool? value)
	{
		if (!value.HasValue)
		{
			return true;
		}
		return value.GetValueOrDefault();
	}

	public static bool Or(this bool initialBool, Func<bool> predicate)
	{
		return initialBool || predicate();
	}

	public static bool And(this bool initialBool, Func<bool> predicate)
	{
		return initialBool && predicate();
	}

	/// <summary>
	/// Both operands are already evaluated by the time this runs, so | and &amp; give the same
	/// result as || and &amp;&amp;.
	/// </summary>
	public static bool Or(this bool left, bool right)
	{
		return left | right;
	}

	public static bool And(this bool left, bool right)
    {
        return left & right;
    }
}

/*
 * Supplies the current UTC time through an interface instead of the static clock.
 */
using System;

namespace DalleRio.Application.Common
{
	public interface IDateTime
	{
		DateTime UtcNow { get; }
	}
}

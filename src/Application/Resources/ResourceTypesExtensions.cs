/*
 * Builds lowercase, dot-separated message routing keys and queue names for resources. A missing
 * organisation id or access type becomes "*", so the same text can also serve as a wildcard
 * binding pattern.
 */
using System;
using DalleRio.Domain.Organisations.ValueObjects;

namespace DalleRio.Application.Resources
{
	public static class ResourceTypesExtensions
	{
		public static string GetRoutingKey(this ResourceType resourceType, Guid? organisationId, ResourceAccessTypes? resourceAccessTypes)
		{
			return $"{organisationId?.ToString() ?? "*"}.resources.{resourceType.ToString()}.{resourceAccessTypes?.ToString() ?? "*"}".ToLower();
		}

		public static string GetRoutingKey(this ResourceType resourceType, Guid? organisationId, string action)
		{
			return $"{organisationId?.ToString() ?? "*"}.resources.{resourceType.ToString()}.{action}".ToLower();
		}

		public static string GetQueue(this ResourceType resourceType, Guid? organisationId, string consumer, string suffix)
		{
			// The suffix gets its own dot only when it has text. For example, a null organisation,
			// consumer "Sync" and an empty suffix give "*.sync.resources.<type>".
			return $"{organisationId?.ToString() ?? "*"}.{consumer}.resources.{resourceType:G}{(suffix.IsNotNullOrWhiteSpace() ? $".{suffix}" : "")}"
				.ToLower();
		}
	}
}

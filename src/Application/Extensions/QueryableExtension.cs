/*
 * Turns a LINQ query's expression tree into an ODataQuery through ODataQuery.Translate.
 */
using System.Linq;
using DalleRio.Application.Clients.OData;

namespace DalleRio.Application.Extensions
{
	public static class QueryableExtension
	{
		public static ODataQuery ToODataQuery<T>(this IQueryable<T> query)
		{
			return ODataQuery.Translate(query.Expression);
		}
	}
}

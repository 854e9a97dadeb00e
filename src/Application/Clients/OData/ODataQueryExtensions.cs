/*
 * Turns a LINQ query built over an empty queryable into OData filter, ordering, skip and take
 * values, and applies them as defaults to the given query, creating a new query when none is
 * given.
 */
#nullable enable
using System.Diagnostics.CodeAnalysis;
using DalleRio.Application.Extensions;

namespace DalleRio.Application.Clients.OData
{
    public static class ODataQueryExtensions
    {
        public static ODataQuery WithDefaultQuery<TQueryModel>(
            this ODataQuery odataQuery,
            Func<IQueryable<TQueryModel>,
                IQueryable<TQueryModel>> query)
        {
            odataQuery ??= new ODataQuery();

            // The query only ever runs against an empty source, so it serves only to be translated
            // by ToODataQuery.
            var defaultQuery = query(Enumerable.Empty<TQueryModel>().AsQueryable()).ToODataQuery();

            return odataQuery
                .WithDefaultFilter(defaultQuery.Filter)
                .WithDefaultOrderBy(defaultQuery.OrderBy)
                .WithDefaultSkip(defaultQuery.Skip)
                .WithDefaultTake(defaultQuery.Take);
        }
    }
}

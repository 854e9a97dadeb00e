/*
 * Marks every public property of the destination type as ignored on an AutoMapper map, so no
 * destination member is filled by convention.
 */
using System.Linq.Expressions;
using AutoMapper;

namespace DalleRio.Application.Extensions
{
	public static class MappingExtensions
	{
		public static IMappingExpression<TSource, TDestination> IgnoreAllMembers<TSource, TDestination>
			(this IMappingExpression<TSource, TDestination> expr)
		{
			foreach (var property in typeof(TDestination).GetProperties())
			{
				expr.ForMember(property.Name, opt => opt.Ignore());
			}
			return expr;
		}
	}
}

/*
 * Builds one AutoMapper profile by scanning the application's assemblies for types that implement
 * the mapping interfaces. It creates an instance of each such type and lets it register its maps
 * on this profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoMapper;
using DalleRio.Application.Common;

namespace DalleRio.Application.Mapping
{
	public class MappingProfile : Profile
	{
		public MappingProfile()
		{
			ApplyMappingsFromAssembly(Assemblies.DallerioAssemblies);
		}

		private void ApplyMappingsFromAssembly(IEnumerable<Assembly> assemblies)
		{
			var types = assemblies
				.SelectMany(i => i.GetTypes())
				.Where(t => t.GetInterfaces()
					.Any(i => i.IsGenericType && 
						(i.GetGenericTypeDefinition() == typeof(IMap<>) || 
						 i.GetGenericTypeDefinition() == typeof(IMap<,>) || 
						 i.GetGenericTypeDefinition() == typeof(IMapTo<>) ||
						 i.GetGenericTypeDefinition() == typeof(IMapFrom<>))))
				.ToList();

			foreach (var type in types)
			{
				try
				{
					// Each matched type needs a parameterless constructor. Any failure is rethrown
					// with the type's full name so the faulty mapping can be found.
					var instance = Activator.CreateInstance(type);
					// Interfaces are matched by CLR name, where "`1" and "`2" give the generic
					// arity. A type that implements the same interface for several type arguments
					// therefore has every one of those methods invoked.
					var methodInfos = type.GetInterfaces().Where(i => i.Name == "IMap`1").Select(i => i.GetMethod("Map"))
						.Concat(type.GetInterfaces().Where(i => i.Name == "IMap`2").Select(i => i.GetMethod("Map")))
						.Concat(type.GetInterfaces().Where(i => i.Name == "IMapTo`1").Select(i => i.GetMethod("MapTo")))
						.Concat(type.GetInterfaces().Where(i => i.Name == "IMapFrom`1").Select(i => i.GetMethod("MapFrom")))
						.ToList();
					methodInfos.ForEach(i => i.Invoke(instance, new object[] { this }));
				}
				catch (Exception e)
				{
					throw new InvalidOperationException(
						$"Failed to apply mapping for type '{type.FullName}'",
						e);
				}
			}
		}
	}
}

/*
 * Mapping interfaces whose default methods register AutoMapper maps between a given type and the
 * implementing class's runtime type, in one or both directions. The two-argument form maps between
 * its own arguments.
 */
using AutoMapper;

namespace DalleRio.Application.Mapping
{
	public interface IMap<TSource, TDestination>
	{
		void Map(Profile profile) => profile.CreateMap(typeof(TSource), typeof(TDestination));
	}

	public interface IMap<T>
	{
		void Map(Profile profile)
		{
			profile.CreateMap(typeof(T), GetType());
			profile.CreateMap(GetType(), typeof(T));
		}
	}

	public interface IMapTo<T>
	{
		void MapTo(Profile profile) => profile.CreateMap(GetType(), typeof(T));
	}

	public interface IMapFrom<T>
	{
		void MapFrom(Profile profile) => profile.CreateMap(typeof(T), GetType());
	}
}

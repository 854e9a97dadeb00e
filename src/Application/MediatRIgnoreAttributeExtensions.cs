/*
 * Filters an IServiceCollection in place, dropping each registration whose implementation class,
 * or the class directly enclosing it, carries MediatRIgnoreAttribute, and returns the same
 * collection for chaining.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application
{
    public static class MediatRIgnoreAttributeExtensions
    {
        public static IServiceCollection RemoveMediatRIgnoredServices(this IServiceCollection services)
        {
            var servicesToRemove = services.Where(i =>
            {
                // Registrations without an ImplementationType, such as factory or instance ones,
                // are kept.
                if (i.ImplementationType.IsNull()) return false;
                if (i.ImplementationType.HasAttribute<MediatRIgnoreAttribute>()) return true;
                // Only one enclosing level is checked, so a class nested two levels inside a
                // marked class stays registered.
                if (i.ImplementationType.DeclaringType.IsNotNull() &&
                    i.ImplementationType.DeclaringType.HasAttribute<MediatRIgnoreAttribute>()) return true;
                return false;
            }).ToList();

            // Matches are first collected into a list so the collection is not changed while it is
            // being enumerated.
            foreach (var service in servicesToRemove)
            {
                services.Remove(service);
            }

            return services;
        }
    }
}

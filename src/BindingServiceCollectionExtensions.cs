/*
 * Scans the configured assemblies and registers every binding declared by attributes, in one pass.
 * The pass rejects repeated assemblies, resolves types into groups and validates the groups before
 * adding anything, so an invalid set throws before the collection is touched. A separate helper
 * builds a throwaway provider to check the result.
 */
using System;
using System.Linq;
using DalleRio.Application.Common;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio;

public static class BindingServiceCollectionExtensions
    {
        /// <summary>
        /// This flag is static and shared by every collection in the process. After the first
        /// checked call, later checked calls return their collection unchanged, and passing false
        /// neither reads nor sets the flag.
        /// </summary>
        static bool HasAddedBindings = false;

        public static IServiceCollection AddBindings(this IServiceCollection services, bool checkIfAlreadyAdded = true)
        {
            if (checkIfAlreadyAdded)
            {
                if (HasAddedBindings)
                {
                    return services;
                }

                HasAddedBindings = true;
            }

            var assemblies = Assemblies.DallerioAssemblies;

            var duplicatedAssemblies = assemblies.Where(i => assemblies.Count(x => i == x) > 1).Distinct().ToList();

            if (duplicatedAssemblies.Any())
            {
                throw new InvalidOperationException("Duplicated assemblies found in Assemblies.DallerioAssemblies: " + string.Join(", ", duplicatedAssemblies));
            }

            var types = BindingEngine.GetTypesFromAssemblies(assemblies);

            var serviceTypeBindings = BindingEngine.ResolveBindings(types);

            var validationResult = BindingEngine.Validate(serviceTypeBindings);

            if (!validationResult.IsValid)
            {
                throw new InvalidServiceCollectionException(validationResult);
            }

            BindingEngine.AddToServiceCollection(serviceTypeBindings, services);

            return services;
        }

        /// <summary>
        /// Builds a provider that checks every registration can be constructed, and throws when one can not.
        /// </summary>
        public static void ValidateServiceCollection(IServiceCollection services)
        {
            services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true }).Dispose();
        }
    }

/*
 * Turns attributes on loaded types into dependency injection registrations, in steps the caller
 * runs in order. ResolveBindings groups each class's BindingAttribute entries by service type.
 * Validate then checks each group, and AddToServiceCollection registers the group's bindings. A
 * group is treated as having one BindingType: Multiple registers every binding, and any other type
 * registers only the highest-priority binding, through TryAdd. Public static properties tagged
 * with BindingFactoryAttribute supply a factory, which replaces constructor activation for the
 * matching service type on the same class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace DalleRio;

public static class BindingEngine
{
    public static IEnumerable<Type> GetTypesFromAssemblies(IEnumerable<Assembly> assemblies)
    {
        // SelectMany is lazy, so a ReflectionTypeLoadException from GetTypes only surfaces once
        // ResolveBindings starts enumerating the types.
        return assemblies.SelectMany(i => i.GetTypes());
    }

    public static List<ServiceTypeBindings> ResolveBindings(IEnumerable<Type> types)
    {
        var serviceTypeBindings = new List<ServiceTypeBindings>();

        foreach (var type in types)
        {
            // Inherited attributes are ignored, so a subclass is bound only by the attributes it
            // declares itself.
            var bindingAttributes = type.GetCustomAttributes<BindingAttribute>(false);

            if (bindingAttributes.IsNullOrEmpty())
            {
                continue;
            }

            var bindingFactories = new List<BindingFactory>();

            // GetProperties returns public properties only, so a non-public factory property is
            // never seen.
            foreach (var propertyInfo in type.GetProperties())
            {
                var bindingFactoryAttributes = propertyInfo.GetCustomAttributes<BindingFactoryAttribute>(false);

                if (bindingFactoryAttributes.IsNullOrEmpty())
                    continue;

                // A tagged property without a static getter stops the whole resolution with an
                // exception instead of being skipped.
                if (propertyInfo.GetMethod.IsNull())
                {
                    throw new InvalidOperationException($"The binding factory property {propertyInfo.Name} for type {type.FullName} does not have a getter");
                }

                if (!propertyInfo.GetMethod.IsStatic)
                {
                    throw new InvalidOperationException($"The binding factory property {propertyInfo.Name} for type {type.FullName} is not static.");
                }

                foreach (var bindingFactoryAttribute in bindingFactoryAttributes)
                {
                    // The getter is bound with no target and called here, once for each attribute,
                    // so the factory object is taken during resolution. If the getter's return
                    // type doesn't fit Func<IServiceProvider, object>, CreateDelegate throws.
                    var @delegate = Delegate.CreateDelegate(typeof(Func<Func<IServiceProvider, object>>), null, propertyInfo.GetMethod)
                        as Func<Func<IServiceProvider, object>>;

                    bindingFactories.Add(new BindingFactory
                    {
                        Factory = @delegate(),
                        ServiceType = bindingFactoryAttribute.ServiceType
                    });
                }
            }

            foreach (var bindingAttribute in bindingAttributes)
            {
                var serviceType = bindingAttribute.ServiceType;

                // Groups are matched by FullName, so same-named service types from different
                // assemblies share one group, and the first one seen sets the group's ServiceType.
                var currentServiceTypeBindings = serviceTypeBindings.SingleOrDefault(i => i.ServiceType.FullName == serviceType.FullName);

                if (currentServiceTypeBindings.IsNull())
                {
                    currentServiceTypeBindings = new ServiceTypeBindings(serviceType);
                    serviceTypeBindings.Add(currentServiceTypeBindings);
                }

                // Factory is the factory this class declares for the same service type, or null,
                // in which case Implementation is activated. Two factory properties for one
                // service type make SingleOrDefault throw. A factory for a service type with no
                // matching BindingAttribute is ignored.
                currentServiceTypeBindings.Bindings.Add(new Binding
                {
                    Implementation = type,
                    Factory = bindingFactories.SingleOrDefault(i => i.ServiceType == serviceType)?.Factory,
                    Lifetime = bindingAttribute.Lifetime,
                    Priority = bindingAttribute.Priority,
                    BindingType = bindingAttribute.BindingType
                });
            }
        }

        return serviceTypeBindings;
    }

    public static BindingsValidationResult Validate(IEnumerable<ServiceTypeBindings> serviceTypeBindings)
    {
        var result = new BindingsValidationResult();

        foreach (var item in serviceTypeBindings)
        {
            var serviceTypeBindingValidationErrors = new BindingValidationError
            {
                ServiceTypeBindings = item
            };

            // Each group created in ResolveBindings gets a binding as soon as it is created, so
            // First has an element to return. The first binding's type is taken as the group's
            // type.
            var bindingType = item.Bindings.First().BindingType;

            if (!item.Bindings.All(i => i.BindingType == bindingType))
            {
                var error = "Not all BindingTypes match:" + Environment.NewLine;

                foreach (var binding in item.Bindings)
                {
                    error += $"  - {binding.Implementation.FullName}: {binding.BindingType.ToDescription()}{Environment.NewLine}";
                }

                serviceTypeBindingValidationErrors.Errors.Add(error);
            }

            // The tie check runs only when the first binding is Default, so a tie among Multiple
            // bindings passes. Example: two classes that both sit at the highest priority for one
            // service give one error naming both classes, while one higher and one lower binding
            // pass.
            if (bindingType == BindingTypes.Default)
            {
                var highestPriority = item.Bindings.Max(i => (int)i.Priority);
                var bindingsWithHighestPriority = item.Bindings.Where(i => (int)i.Priority == highestPriority);

                if (bindingsWithHighestPriority.Count() > 1)
                {

                    var error = "There are multiple bindings with the same highest priority:" + Environment.NewLine;

                    foreach (var binding in bindingsWithHighestPriority)
                    {
                        error += $"       - {binding.Implementation.FullName} ({item.ServiceType.FullName}) : {binding.Priority.ToDescription()}{Environment.NewLine}";
                    }

                    serviceTypeBindingValidationErrors.Errors.Add(error);
                }
            }

            // A service type is added to the result only when it has at least one error, so an
            // empty list means every group passed.
            if (serviceTypeBindingValidationErrors.Errors.Any())
            {
                result.ValidationErrors.Add(serviceTypeBindingValidationErrors);
            }
        }

        return result;
    }

    public static void AddToServiceCollection(IEnumerable<ServiceTypeBindings> serviceTypeBindings, IServiceCollection services)
    {
        foreach (var item in serviceTypeBindings)
        {
            var bindingType = item.Bindings.First().BindingType;

            // OrderByDescending is stable, so bindings with equal priority keep the order in which
            // they were discovered.
            var orderedBindings = item.Bindings.OrderByDescending(i => (int)i.Priority);

            // Every binding is added, highest priority first, and resolving IEnumerable of the
            // service yields them in that registration order.
            if (bindingType == BindingTypes.Multiple)
            {
                foreach (var binding in orderedBindings)
                {
                    // When a factory is present it replaces Implementation as the way the service
                    // is built.
                    var serviceDescriptor = binding.Factory.IsNull()
                       ? new ServiceDescriptor(item.ServiceType, binding.Implementation, binding.Lifetime)
                       : new ServiceDescriptor(item.ServiceType, binding.Factory, binding.Lifetime);

                    services.Add(serviceDescriptor);
                    LogAddService(serviceDescriptor, bindingType, binding.Priority, binding.Factory);
                }
            }
            else
            {
                // Any type other than Multiple keeps only the top-priority binding; on a tie, the
                // one discovered first wins.
                var binding = orderedBindings.First();

                var serviceDescriptor = binding.Factory.IsNull()
                            ? new ServiceDescriptor(item.ServiceType, binding.Implementation, binding.Lifetime)
                            : new ServiceDescriptor(item.ServiceType, binding.Factory, binding.Lifetime);

                // TryAdd skips the descriptor when the collection already holds any registration
                // for the service type, so an earlier registration is kept.
                services.TryAdd(serviceDescriptor);

                LogTryAddService(serviceDescriptor, bindingType, binding.Priority, binding.Factory);
            }
        }
    }

    static void LogAddService(ServiceDescriptor service, BindingTypes bindingType, BindingPriorities priority, Func<IServiceProvider, object> factory)
    {
        if (!factory.IsNull())
        {
            factory.Target?.ToString();
        }
    }

    static void LogTryAddService(ServiceDescriptor service, BindingTypes bindingType, BindingPriorities priority, Func<IServiceProvider, object> factory)
    {
        if (!factory.IsNull())
        {
            factory.Target?.ToString();
        }
    }
}

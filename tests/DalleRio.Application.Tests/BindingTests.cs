/*
 * Tests the attribute-driven service registration. Classes carrying a binding attribute are
 * gathered from the scanned assemblies and added to a service collection. Priority picks the
 * winner for a single-binding service and sets the resolution order of multiple bindings, and a
 * factory property can build the instance. Services builds the shared collection that CacheTests
 * also uses. The last test briefly changes the shared assembly list, which is why parallel test
 * runs are turned off above.
 */
using System.Reflection;
using System.Reflection.Emit;
using DalleRio.Application.Common;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Xunit;

// One test adds conflicting bindings to the scanned assemblies for a moment, so no test runs beside
// another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalleRio.Application.Tests;

public interface IGreeter
{
    string Name { get; }
}

[Binding(typeof(IGreeter))]
public class PlainGreeter : IGreeter
{
    public string Name => "plain";
}

/// <summary>
/// High priority and a singleton lifetime: the first test expects this class to win over
/// PlainGreeter, with one IGreeter descriptor that has this lifetime.
/// </summary>
[Binding(typeof(IGreeter), Priority = BindingPriorities.High, Lifetime = ServiceLifetime.Singleton)]
public class PreferredGreeter : IGreeter
{
    public string Name => "preferred";
}

[Binding(typeof(IStep), BindingType = BindingTypes.Multiple)]
public class FirstStep : IStep
{
}

/// <summary>
/// Highest priority puts this step first: the first test expects SecondStep to resolve before
/// FirstStep.
/// </summary>
[Binding(typeof(IStep), BindingType = BindingTypes.Multiple, Priority = BindingPriorities.Highest)]
public class SecondStep : IStep
{
}

public interface IStep
{
}

public interface IFactoryMade
{
    string Origin { get; }
}

[Binding(typeof(IFactoryMade))]
public class FactoryMade : IFactoryMade
{
    public FactoryMade(string origin) => Origin = origin;

    public string Origin { get; }

    /// <summary>
    /// FactoryMade has only a string constructor, and the first test expects Origin to be
    /// "factory", so the instance comes from this delegate.
    /// </summary>
    [BindingFactory(typeof(IFactoryMade))]
    public static Func<IServiceProvider, object> Factory => _ => new FactoryMade("factory");
}

[Binding(typeof(MethodGroupMade))]
public class MethodGroupMade
{
    /// <summary>
    /// Same factory shape as FactoryMade, but given as a method group instead of a lambda; the test
    /// only checks that an instance resolves.
    /// </summary>
    [BindingFactory(typeof(MethodGroupMade))]
    public static Func<IServiceProvider, object> Factory => Create;

    private static object Create(IServiceProvider provider) => new MethodGroupMade();
}

public class BindingTests
{
    /// <summary>
    /// The memory cache and logger go in before the bindings because bound services need them;
    /// without the logger, validation fails in the third test. checkIfAlreadyAdded is false because
    /// the second test shows that a default call adds nothing once AddBindings has already run.
    /// </summary>
    internal static IServiceCollection Services() => new ServiceCollection()
        .AddMemoryCache()
        .AddSingleton<ILogger>(new LoggerConfiguration().CreateLogger())
        .AddBindings(checkIfAlreadyAdded: false);

    [Fact]
    public void AddBindingsRegistersEveryBinding()
    {
        var services = Services();
        // Validation builds every registration up front, so one that cannot be constructed throws
        // an AggregateException here rather than at the first resolve.
        BindingServiceCollectionExtensions.ValidateServiceCollection(services);
        using var provider = services.BuildServiceProvider();

        Assert.IsType<PreferredGreeter>(provider.GetRequiredService<IGreeter>());
        // A single IGreeter descriptor means the lower-priority PlainGreeter is not registered
        // beside the winner.
        Assert.Equal(ServiceLifetime.Singleton, services.Single(i => i.ServiceType == typeof(IGreeter)).Lifetime);
        Assert.Equal(new[] { typeof(SecondStep), typeof(FirstStep) }, provider.GetServices<IStep>().Select(i => i.GetType()));
        Assert.Equal("factory", provider.GetRequiredService<IFactoryMade>().Origin);
        Assert.NotNull(provider.GetRequiredService<MethodGroupMade>());
        // DefaultDateTime is not declared in this file, so the scan reaches past the test
        // assembly.
        Assert.IsType<DefaultDateTime>(provider.GetRequiredService<IDateTime>());
    }

    [Fact]
    public void EarlierRegistrationAndRepeatedCallsAreKept()
    {
        // An IGreeter registered before AddBindings is kept as the only descriptor, even though
        // PreferredGreeter has a higher priority.
        var services = new ServiceCollection().AddSingleton<IGreeter, PlainGreeter>().AddBindings(checkIfAlreadyAdded: false);
        Assert.Equal(typeof(PlainGreeter), services.Single(i => i.ServiceType == typeof(IGreeter)).ImplementationType);

        // After this call with the default check, a call on a brand-new collection adds nothing,
        // so the check is not tied to one collection.
        new ServiceCollection().AddBindings();
        Assert.Empty(new ServiceCollection().AddBindings());
    }

    [Fact]
    public void ValidateServiceCollectionThrowsForRegistrationsThatCannotBeBuilt()
    {
        var withoutLogger = new ServiceCollection().AddMemoryCache().AddBindings(checkIfAlreadyAdded: false);
        Assert.Throws<AggregateException>(() => BindingServiceCollectionExtensions.ValidateServiceCollection(withoutLogger));

        // A singleton that depends on a scoped service is rejected by validation as well, not only
        // a missing dependency.
        var scopedInSingleton = new ServiceCollection().AddScoped<IStep, SecondStep>().AddSingleton<Consumer>();
        Assert.Throws<AggregateException>(() => BindingServiceCollectionExtensions.ValidateServiceCollection(scopedInSingleton));
    }

    [Fact]
    public void ValidateReportsMixedTypesAndTiedPriorities()
    {
        // Validate takes hand-built bindings, with no assembly scan. This set mixes a Default and
        // a Multiple binding for one service type, and the report lists each binding with its type
        // in the order given.
        var mixed = new ServiceTypeBindings(typeof(IGreeter))
        {
            Bindings =
            {
                new Binding { Implementation = typeof(PlainGreeter) },
                new Binding { Implementation = typeof(FirstStep), BindingType = BindingTypes.Multiple, Priority = BindingPriorities.High }
            }
        };
        // Two bindings share Medium priority; the assertion below expects exactly two report lines
        // that mention Medium.
        var tied = new ServiceTypeBindings(typeof(IStep))
        {
            Bindings =
            {
                new Binding { Implementation = typeof(FirstStep), Priority = BindingPriorities.Medium },
                new Binding { Implementation = typeof(SecondStep), Priority = BindingPriorities.Medium },
                new Binding { Implementation = typeof(SecondStep), Priority = BindingPriorities.Low }
            }
        };

        // ValidationErrors holds one entry per failing service type, in input order: index 0 is
        // the mixed set and index 1 is the tied set.
        var result = BindingEngine.Validate(new[] { mixed, tied });

        Assert.False(result.IsValid);
        var lines = result.ValidationErrors[0].Errors.Single().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "Not all BindingTypes match:", $"  - {typeof(PlainGreeter).FullName}: Default", $"  - {typeof(FirstStep).FullName}: Multiple" }, lines);
        Assert.Equal(2, result.ValidationErrors[1].Errors.Single().Split(Environment.NewLine).Count(i => i.Contains("Medium")));
        // PlainGreeter's unset priority and PreferredGreeter's High do not tie, so the resolved
        // pair passes validation.
        Assert.True(BindingEngine.Validate(BindingEngine.ResolveBindings(new[] { typeof(PlainGreeter), typeof(PreferredGreeter) })).IsValid);
    }

    [Fact]
    public void AddBindingsRefusesConflictsAndDuplicatedAssemblies()
    {
        // DallerioAssemblies is a shared mutable list. Each addition below is undone in a finally
        // block so that later tests see it unchanged.
        var assemblies = Assemblies.DallerioAssemblies;
        // Emits two public types, First and Second, each bound to IStep through the attribute's
        // Type-only constructor. The expected error names IStep alone.
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("DalleRio.Conflicts"), AssemblyBuilderAccess.Run);
        var module = assembly.DefineDynamicModule("DalleRio.Conflicts");
        foreach (var name in new[] { "First", "Second" })
        {
            var type = module.DefineType(name, TypeAttributes.Public);
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(BindingAttribute).GetConstructor(new[] { typeof(Type) })!, new object[] { typeof(IStep) }));
            // CreateType completes each emitted type so that it appears among the assembly's types
            // when scanned.
            type.CreateType();
        }

        assemblies.Add(assembly);
        try
        {
            var exception = Assert.Throws<InvalidServiceCollectionException>(() => new ServiceCollection().AddBindings(checkIfAlreadyAdded: false));
            Assert.Equal(typeof(IStep), exception.BindingsValidationResult.ValidationErrors.Single().ServiceTypeBindings.ServiceType);
        }
        finally
        {
            // The entry added just above is the last one, so removing at Count - 1 restores the
            // list.
            assemblies.RemoveAt(assemblies.Count - 1);
        }

        // The test assembly is already scanned, since its bindings resolve in the first test, so
        // adding it again duplicates it and AddBindings throws.
        assemblies.Add(typeof(BindingTests).Assembly);
        try
        {
            Assert.Throws<InvalidOperationException>(() => new ServiceCollection().AddBindings(checkIfAlreadyAdded: false));
        }
        finally
        {
            assemblies.RemoveAt(assemblies.Count - 1);
        }
    }

    /// <summary>
    /// A singleton needing IStep, used only to set up the scoped-in-singleton failure.
    /// </summary>
    public class Consumer
    {
        public Consumer(IStep step)
        {
        }
    }
}

/*
 * Checks pieces of the application layer through their results: the maps MappingProfile registers
 * from the IMapFrom, IMapTo, IMap and IMap<TSource, TDestination> declarations, the removal of
 * MediatRIgnore-marked registrations, the routing keys and queue names built for resource types,
 * and the data carried by the validation, not-found and unauthorized exceptions.
 */
using AutoMapper;
using DalleRio.Application.Common.Exceptions;
using DalleRio.Application.Extensions;
using DalleRio.Application.Mapping;
using DalleRio.Application.Resources;
using DalleRio.Domain.Organisations.ValueObjects;
using FluentValidation.Results;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DalleRio.Application.Tests;

public class Source
{
    public string Name { get; set; }
    public int Count { get; set; }
}

/// <summary>
/// Declares only a Source-to-FromDto map; ToDto declares the reverse direction and BothDto declares
/// both.
/// </summary>
public class FromDto : IMapFrom<Source>
{
    public string Name { get; set; }
}

public class ToDto : IMapTo<Source>
{
    public string Name { get; set; }
}

public class BothDto : IMap<Source>
{
    public int Count { get; set; }
}

public class PairTarget
{
    public string Name { get; set; }
}

/// <summary>
/// Has no members: the map between Source and PairTarget is declared by this third type, and Name
/// carries over by matching names.
/// </summary>
public class PairMap : IMap<Source, PairTarget>
{
}

public class IgnoredDto : IMapFrom<Source>
{
    public string Name { get; set; }
    public int Count { get; set; }

    /// <summary>
    /// Its own MapFrom replaces the default map and ignores every member, so mapping leaves Name
    /// null and Count 0.
    /// </summary>
    public void MapFrom(Profile profile) => profile.CreateMap<Source, IgnoredDto>().IgnoreAllMembers();
}

[MediatRIgnore]
public class IgnoredHandler
{
    /// <summary>
    /// Carries no attribute of its own, yet it is removed along with its marked outer class.
    /// </summary>
    public class Nested
    {
    }
}

public class KeptHandler
{
}

public class ApplicationPartsTests
{
    [Fact]
    public void MappingProfileRegistersEveryMap()
    {
        var mapper = new MapperConfiguration(config => config.AddProfile<MappingProfile>()).CreateMapper();
        var source = new Source { Name = "Ann", Count = 3 };

        Assert.Equal("Ann", mapper.Map<FromDto>(source).Name);
        Assert.Equal("Bo", mapper.Map<Source>(new ToDto { Name = "Bo" }).Name);
        Assert.Equal(3, mapper.Map<BothDto>(source).Count);
        Assert.Equal(4, mapper.Map<Source>(new BothDto { Count = 4 }).Count);
        Assert.Equal("Ann", mapper.Map<PairTarget>(source).Name);
        var ignored = mapper.Map<IgnoredDto>(source);
        Assert.Null(ignored.Name);
        Assert.Equal(0, ignored.Count);
    }

    [Fact]
    public void RemovesMediatRIgnoredServices()
    {
        var services = new ServiceCollection()
            .AddTransient<IgnoredHandler>()
            .AddTransient<IgnoredHandler.Nested>()
            .AddTransient<KeptHandler>()
            .AddSingleton(new object())
            .AddScoped(_ => new IgnoredHandler())
            .RemoveMediatRIgnoredServices();

        // The type registrations of IgnoredHandler and its Nested class are removed, while the
        // factory registration of IgnoredHandler stays and the rest keep their order.
        Assert.Equal(new[] { typeof(KeptHandler), typeof(object), typeof(IgnoredHandler) }, services.Select(i => i.ServiceType));
    }

    [Fact]
    public void ResourceRoutingKeysAndQueues()
    {
        var organisationId = Guid.NewGuid();

        // Keys read {organisation or *}.resources.{type}.{access}, with both names lowercased, and
        // a null organisation or access becomes *.
        Assert.Equal($"{organisationId}.resources.order.created", ResourceType.Order.GetRoutingKey(organisationId, ResourceAccessTypes.Created));
        Assert.Equal("*.resources.store.*", ResourceType.Store.GetRoutingKey(null, (ResourceAccessTypes?)null));
        Assert.Equal("*.resources.product.priced", ResourceType.Product.GetRoutingKey(null, "Priced"));
        // Queues put the lowercased prefix before resources; a whitespace suffix is left out,
        // while Retry is appended lowercased.
        Assert.Equal("*.sync.resources.customer", ResourceType.Customer.GetQueue(null, "Sync", " "));
        Assert.Equal($"{organisationId}.sync.resources.customer.retry", ResourceType.Customer.GetQueue(organisationId, "Sync", "Retry"));
    }

    [Fact]
    public void Exceptions()
    {
        var validation = new ValidationException(new[]
        {
            new ValidationFailure("Name", "required"), new ValidationFailure("Name", "required"),
            new ValidationFailure("Name", "too short"), new ValidationFailure("Age", "low")
        });
        Assert.Equal("One or more validation failures have occurred.", validation.Message);
        // Failures are grouped by property name, and the duplicate "required" for Name appears
        // once.
        Assert.Equal(new[] { "required", "too short" }, validation.Failures["Name"]);
        Assert.Equal(new[] { "low" }, ValidationException.For(new ValidationFailure("Age", "low")).Failures["Age"]);
        Assert.Empty(new ValidationException().Failures);

        var id = Guid.NewGuid();
        var notFound = new EntityNotFoundException("Order", id);
        Assert.Equal($"Entity \"Order\" ({id}) was not found.", notFound.Message);
        Assert.Equal(id.ToString(), notFound.Key);
        // Key is the key's text for any key type, here the integer 5.
        Assert.Equal("5", new EntityNotFoundException("Order", 5).Key);
        Assert.Equal("Entity was not found.", new EntityNotFoundException().Message);

        var unauthorized = new UnauthorizedException("policy", null);
        // A null reasons list becomes empty, and given reasons are joined with commas into the
        // message.
        Assert.Empty(unauthorized.Reasons);
        Assert.Equal("policy", unauthorized.Policy);
        Assert.Equal("Failed reasons: a, b", new UnauthorizedException("policy", new[] { "a", "b" }).Message);
    }
}

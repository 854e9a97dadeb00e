/*
 * Holds four boolean Disable flags in one Auditable object per TestConfiguration, and its Binding
 * attribute gives it a Scoped lifetime, so each scope has its own flags.
 */
namespace DalleRio.Application.Utilities.Tests;

[Binding(typeof(ITestConfiguration),
    Lifetime = Microsoft.Extensions.DependencyInjection.ServiceLifetime.Scoped)]
public class TestConfiguration : ITestConfiguration
{
    public Auditable Auditable { get; } = new Auditable();
}

public class Auditable
{
    public bool DisableCreatedAt { get; set; }
    public bool DisableCreatedBy { get; set; }
    public bool DisableLastModifiedAt { get; set; }
    public bool DisableLastModifiedBy { get; set; }
}

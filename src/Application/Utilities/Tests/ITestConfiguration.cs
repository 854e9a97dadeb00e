/*
 * Test configuration that exposes a single read-only Auditable value.
 */
namespace DalleRio.Application.Utilities.Tests;

public interface ITestConfiguration
{
    Auditable Auditable { get; }
}

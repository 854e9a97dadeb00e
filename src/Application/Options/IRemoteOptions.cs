/*
 * An IOptions subtype that declares no members of its own.
 */
namespace DalleRio.Application.Options;

public interface IRemoteOptions : IOptions
{
}

/*
 * Records the failing policy and its reasons; null reasons become an empty sequence, so Reasons is
 * never null and the message then ends after "Failed reasons: ".
 */
namespace DalleRio.Application.Common.Exceptions;

public class UnauthorizedException : Exception
{
    public UnauthorizedException(string failingPolicy, IEnumerable<string>? reasons)
        : base($"Failed reasons: {string.Join(", ", reasons ?? Enumerable.Empty<string>())}")
    {
        Policy = failingPolicy;
        Reasons = reasons ?? Enumerable.Empty<string>();
    }

    public IEnumerable<string> Reasons { get; }

    public string Policy { get; set; }
}

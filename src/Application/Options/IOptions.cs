namespace DalleRio.Application.Options;

/// <summary>
/// Options bound from the configuration section that Position names.
/// </summary>
public interface IOptions
{
    string Position { get; }
}

namespace DalleRio;

/// <summary>
/// Default registers only the highest-priority binding of a service; Multiple registers them all.
/// </summary>
public enum BindingTypes
{
	Default,
	Multiple
}

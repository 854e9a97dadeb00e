namespace DalleRio;

/// <summary>
/// Compared as int: among Default bindings of one service the highest priority is registered.
/// </summary>
public enum BindingPriorities
{
	Lowest,
	Low,
	Medium,
	High,
	Highest
}

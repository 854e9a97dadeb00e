/*
 * Names the environments the application tells apart: development and West Europe.
 */
namespace DalleRio.Application.Environments
{
	public enum EnvironmentIdentifiers
	{
		Development,
		WestEurope
	}
}

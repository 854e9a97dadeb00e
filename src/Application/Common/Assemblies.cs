/*
 * Collects the DalleRio assemblies and caches the list on first access, for example for the mapping
 * profile's type scan. It walks breadth-first, starting from loaded assemblies whose names begin
 * with "DalleRio.", and loads and queues each referenced DalleRio assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DalleRio.Application.Common
{
	public static class Assemblies
	{
		private static List<Assembly> _dallerioAssemblies;

		public static List<Assembly> DallerioAssemblies => _dallerioAssemblies ??= GetOrLoadDalleRioAssemblies();

		//This magic ensures that any DalleRio assembly that is referenced elsewhere gets loaded even if it is not referenced in the current Assembly
		private static List<Assembly> GetOrLoadDalleRioAssemblies()
		{
			var assemblies = new List<Assembly>();
			var loadedAssemblies = new HashSet<string>();
			var assembliesToCheck = new Queue<Assembly>();

			AppDomain.CurrentDomain.GetAssemblies()
				.Where(i => i.FullName.StartsWith("DalleRio."))
				.ToList()
				.ForEach(i => assembliesToCheck.Enqueue(i));
			while (assembliesToCheck.Any())
			{
				var assemblyToCheck = assembliesToCheck.Dequeue();

				// The set of full names stops an assembly that is reached through several
				// references from being added twice.
				if (loadedAssemblies.Contains(assemblyToCheck.FullName))
				{
					continue;
				}

				loadedAssemblies.Add(assemblyToCheck.FullName);
				assemblies.Add(assemblyToCheck);

				foreach (var referencedAssembly in assemblyToCheck.GetReferencedAssemblies().Where(i => i.FullName.StartsWith("DalleRio.")).ToList())
				{
					if (!loadedAssemblies.Contains(referencedAssembly.FullName) &&
						!assembliesToCheck.Any(i => i.FullName == referencedAssembly.FullName))
					{
						// Assembly.Load throws if a referenced assembly cannot be found, and that
						// ends the whole walk.
						var loadedAssembly = Assembly.Load(referencedAssembly);
						assembliesToCheck.Enqueue(loadedAssembly);
						loadedAssemblies.Add(assemblyToCheck.FullName);
					}
				}
			}

			// The result is sorted by full name.
			return assemblies.OrderBy(i => i.FullName).Distinct().ToList();
		}
	}
}

/*
 * Replaces the host's default JSON configuration with a fixed chain of optional files derived from
 * the application name, followed by environment variables, command-line arguments, caller sources
 * and local override files. It prints each path and whether it exists. Later sources override
 * earlier ones, so appsettings.local.json, added last, wins.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DalleRio.Application.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.Hosting;

namespace DalleRio.Application.Extensions
{
	public static class ConfigurationExtensions
	{
		public static IHostBuilder ConfigureAppConfiguration(this IHostBuilder builder, params string[] args)
		{
			// Passes no delegate, so only the arguments are added on top of the fixed chain.
			return builder.ConfigureAppConfiguration(null, args);
		}

		public static IHostBuilder ConfigureAppConfiguration(this IHostBuilder builder,
			Action<HostBuilderContext, IConfigurationBuilder> configureDelegate = null, params string[] args)
		{
			return builder.ConfigureAppConfiguration((hostingContext, config) =>
			{
				var env = hostingContext.HostingEnvironment;

				Console.WriteLine($"EnvironmentName: {env.EnvironmentName}");
				Console.WriteLine($"ApplicationName: {env.ApplicationName}");
				Console.WriteLine($"ContentRootPath: {env.ContentRootPath}");

				var applicationName = env.ApplicationName;
				var applicationParts = applicationName.Split('.');
				// For example, "DalleRio.Connect.Client" gives scope "connect", company "connect"
				// and project "client", while "DalleRio.A.B.C" gives "a", "a.b" and "c". A name
				// without a dot makes First throw, and a two-part name leaves the company part
				// empty.
				var configScope = applicationParts.Skip(1).First().ToLower();
				var configCompany =  String.Join('.', applicationParts.Skip(1).SkipLast(1)).ToLower();
				var configProject = applicationParts.Last().ToLower();
				var globalConfigFilePath = Path.Combine("config", $"global.appsettings.json");
				var scopedConfigFilePath = Path.Combine("config", $"{configScope}.appsettings.json");
				var companyConfigFilePath = Path.Combine("config", $"{configCompany}.appsettings.json");
				var companyConfigTypedFilePath = Path.Combine("config", $"{configCompany}.{configProject}.appsettings.json");

				Console.WriteLine($"Loading global appsettings for {applicationName}: {globalConfigFilePath} (found: {File.Exists(globalConfigFilePath)})");
				Console.WriteLine($"Loading repository appsettings for {applicationName}: {scopedConfigFilePath} (found: {File.Exists(scopedConfigFilePath)})");
				// With a three-part name the scoped and company paths are the same, so the
				// duplicate line is not printed. The file is still added twice below, which only
				// repeats the same values.
				if (scopedConfigFilePath != companyConfigFilePath)
				{
					Console.WriteLine($"Loading project appsettings for {applicationName}: {companyConfigFilePath} (found: {File.Exists(companyConfigFilePath)})");
				}
				Console.WriteLine($"Loading project type appsettings for {applicationName}: {companyConfigTypedFilePath} (found: {File.Exists(companyConfigTypedFilePath)})");

				// Drops the JSON sources the host registered by default, so only the order set up
				// below applies.
				config.Sources.Where(i => i is JsonConfigurationSource).ForEach(i => config.Sources.Remove(i));

				Console.WriteLine($"Loading project type appsettings for {applicationName}: appsettings.json (found: {File.Exists($"appsettings.json")})");
				Console.WriteLine($"Loading project type appsettings for {applicationName}: appsettings.{env.EnvironmentName}.json (found: {File.Exists($"appsettings.{env.EnvironmentName}.json")})");
				Console.WriteLine($"Loading project type appsettings for {applicationName}: appsettings.local.json (found: {File.Exists($"appsettings.local.json")})");

				// Every file here is optional and is not reloaded on change, so a missing file
				// adds nothing.
				config
					.AddJsonFile($"appsettings.json", true, false)
					.AddJsonFile($"appsettings.{env.EnvironmentName}.json", true, false)
					.AddJsonFile(globalConfigFilePath, true, false)
					.AddJsonFile(scopedConfigFilePath, true, false)
					.AddJsonFile(companyConfigFilePath, true, false)
					.AddJsonFile(companyConfigTypedFilePath, true, false)
					.AddEnvironmentVariables();

				if (args != null)
				{
					config.AddCommandLine(args);
				}

				// Runs after the command line, so sources the caller adds override it. The local
				// override files added afterwards still win over them.
				configureDelegate?.Invoke(hostingContext, config);

				try
				{
					var currentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
					// The found files are added in reversed order, and later sources win, so the
					// file the helper lists first takes precedence. Any failure is only printed
					// and startup goes on.
					new DirectoryInfo(currentDirectory).GetFilesIncludingParentDirectories("global.appsettings.local.json")
						.Reverse()
						.ForEach(i => config.AddJsonFile(i.FullName, true, false));
				}
				catch (Exception e)
				{
					Console.WriteLine(Environment.NewLine + "Failed to add global local appsettings file(s): " +
						e.GetBaseException().Message);
				}

				config.AddJsonFile($"appsettings.local.json", true, false);

				// Builds the configuration once only to print its debug view, which lists every
				// key with its source. The values are masked, as they may hold passwords and
				// connection strings.
				Console.WriteLine(
					$"{Environment.NewLine}Configuration debug view{Environment.NewLine}{config.Build().GetDebugView(_ => "***")}{Environment.NewLine}{Environment.NewLine}");
			});
		}
	}
}

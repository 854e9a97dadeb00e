/*
 * Holds per-environment settings as two preset instances and picks one by identifier. ToJsonStream
 * renders the chosen instance into a JSON configuration document for logging, identity, web
 * endpoints and the message broker. It replaces each "{PropertyName}" token in a template with the
 * matching property value and returns the UTF-8 bytes as a new stream.
 */
using System.IO;
using System.Text;

namespace DalleRio.Application.Environments
{
	public class Environment
	{
		public static readonly Environment WestEurope = new()
		{
			EnvironmentIdentifier = EnvironmentIdentifiers.WestEurope,
			SeqServerUrl = "https://seq.cloud.example",
			SeqServerApiKey = "<seq-api-key>",
			IdentityAuthority = "https://identity.app.cloud.example/",
			OrchestratorUrl = "https://orchestrator.app.cloud.example/",
			PortalUrl = "https://portal.app.cloud.example/",
			AdminUrl = "https://admin.app.cloud.example/",
			RabbitHostName = "broker.cloud.example",
			RabbitPortNumber = "5672",
			RabbitUsername = "v3-printtool",
			RabbitPassword = "<rabbitmq-password-westeurope>",
			RabbitExchange = "DalleRio.Cloud",
			RabbitVirtualHost ="<rabbitmq-virtual-host>",
		};

		/// <summary>
		/// This preset sets no RabbitVirtualHost, so that property stays null. string.Replace with
		/// a null value removes the token, which leaves an empty virtualHost value in the JSON.
		/// </summary>
		public static readonly Environment Development = new()
		{
			EnvironmentIdentifier = EnvironmentIdentifiers.Development,
			SeqServerUrl = "https://seq.cloud.example",
			SeqServerApiKey = "<seq-api-key>",
			IdentityAuthority = "https://identity.v3.cloud.example/",
			OrchestratorUrl = "https://orchestrator.v3.cloud.example/",
			PortalUrl = "https://portal.v3.cloud.example/",
			AdminUrl = "https://admin.v3.cloud.example/",
			RabbitHostName = "rabbitmq.kube.cloud.example",
			RabbitPortNumber = "30000",
			RabbitUsername = "v3-printClient",
			RabbitPassword = "<rabbitmq-password-development>",
			RabbitExchange = "DalleRio.Cloud.Dev",
		};

		/// <summary>
		/// Any identifier other than the two listed falls back to the Development preset.
		/// </summary>
		public static Environment Get(EnvironmentIdentifiers environmentIdentifiers) => environmentIdentifiers switch
		{
			EnvironmentIdentifiers.WestEurope => WestEurope,
			EnvironmentIdentifiers.Development => Development,
			_ => Development
		};

		public EnvironmentIdentifiers EnvironmentIdentifier { get; init; }
		public string SeqServerUrl { get; init; }
		public string SeqServerApiKey { get; init; }
		public string RabbitHostName { get; init; }
		/// <summary>
		/// The port is written into the template without quotes, so it must hold a plain number for
		/// the output to be valid JSON.
		/// </summary>
		public string RabbitPortNumber { get; init; }
		public string RabbitUsername { get; init; }
		public string RabbitPassword { get; init; }
		public string RabbitExchange { get; init; }
		public string RabbitVirtualHost { get; init; }
		public string IdentityAuthority { get; init; }
		public string OrchestratorUrl { get; init; }
		/// <summary>
		/// A private setter still allows the object initializers above, because they run inside
		/// this class, but no outside code can assign these two properties.
		/// </summary>
		public string AdminUrl { get; private set; }
		public string PortalUrl { get; private set; }

		/// <summary>
		/// Values are inserted as raw text without escaping, so they must not contain quotes or
		/// backslashes. In the Serilog section, logs go to the console and to Seq, and the Seq sink
		/// is tied to the "$controlSwitch" level switch.
		/// </summary>
		const string JsonTemplate = @"
{
	""Serilog"": {
		""Using"": [
			""Serilog.Sinks.Seq""
		],
		""MinimumLevel"": {
			""Default"": ""Debug"",
			""Override"": {
				""Microsoft"": ""Warning"",
				""System"": ""Warning"",
				""Microsoft.AspNetCore.Authentication"": ""Information"",
				""Duende.IdentityServer"": ""Warning"",
				""IdentityModel"": ""Information"",
				""MicroElements.Swashbuckle.FluentValidation.FluentValidationRules"": ""Information"",
				""Quartz.Core.QuartzSchedulerThread"": ""Information""
			}
		},
		""LevelSwitches"": {
			""$controlSwitch"": ""Debug""
		},
		""WriteTo"": [
			{
				""Name"": ""Console"",
				""Args"": {
					""theme"": ""Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme::Literate, Serilog.Sinks.Console"",
					""outputTemplate"": ""[{Timestamp:HH:mm:ss} {Level:u3}] {SourceContext}{NewLine}{Message:lj} {Properties:j}{NewLine}{Exception}{NewLine}""
				}
			},
			{
				""Name"": ""Seq"",
				""Args"": {
					""serverUrl"": ""{SeqServerUrl}"",
					""apiKey"": ""{SeqServerApiKey}"",
					""controlLevelSwitch"": ""$controlSwitch""
				}
			}
		],
		""Enrich"": [
			""FromLogContext"",
			""WithMachineName"",
			""WithThreadId"",
			""WithEnvironmentUserName"",
			""WithEnvironmentName""
		],
		""Destructure"": [],
		""Properties"": {
			""AppId"": ""DalleRio.Connect.Client""
		}
	},
	""Identity"": {
		""Authority"": ""{IdentityAuthority}""
	},
	""Orchestrator"": {
		""Url"": ""{OrchestratorUrl}""
	},
	""Portal"": {
		""Url"": ""{PortalUrl}""
	},
	""Admin"": {
		""Url"": ""{AdminUrl}""
	},
	""WebsiteEndpoints"": {
		""AdminUrl"": ""{AdminUrl}"",
		""PortalUrl"": ""{PortalUrl}"",
		""OrchestratorUrl"": ""{OrchestratorUrl}"",
		""IdentityUrl"": ""{IdentityAuthority}""
	},
	""RabbitMQ"": {
		""hostName"": ""{RabbitHostName}"",
		""port"": {RabbitPortNumber},
		""userName"": ""{RabbitUsername}"",
		""password"": ""{RabbitPassword}"",
		""exchange"": ""{RabbitExchange}"",
        ""virtualHost"": ""{RabbitVirtualHost}""
	}
}
";

		public Stream ToJsonStream() => ToJsonStream(JsonTemplate);

		/// <summary>
		/// Any template can be passed in. Tokens it lacks are simply not found, and tokens for
		/// other names are left as they are. Replacement runs property by property, so a value that
		/// itself contains a later token's text would also be replaced.
		/// </summary>
		public Stream ToJsonStream(string template) => new MemoryStream(
			Encoding.UTF8.GetBytes(template
				.Replace(GetReplaceToken(nameof(SeqServerUrl)), SeqServerUrl)
				.Replace(GetReplaceToken(nameof(SeqServerApiKey)), SeqServerApiKey)
				.Replace(GetReplaceToken(nameof(IdentityAuthority)), IdentityAuthority)
				.Replace(GetReplaceToken(nameof(OrchestratorUrl)), OrchestratorUrl)
				.Replace(GetReplaceToken(nameof(PortalUrl)), PortalUrl)
				.Replace(GetReplaceToken(nameof(AdminUrl)), AdminUrl)
				.Replace(GetReplaceToken(nameof(RabbitHostName)), RabbitHostName)
				.Replace(GetReplaceToken(nameof(RabbitPortNumber)), RabbitPortNumber)
				.Replace(GetReplaceToken(nameof(RabbitUsername)), RabbitUsername)
				.Replace(GetReplaceToken(nameof(RabbitPassword)), RabbitPassword)
				.Replace(GetReplaceToken(nameof(RabbitExchange)), RabbitExchange)
				.Replace(GetReplaceToken(nameof(RabbitVirtualHost)), RabbitVirtualHost)
			)
		);

		/// <summary>
		/// For example, "SeqServerUrl" becomes "{SeqServerUrl}", which matches the placeholders in
		/// the template.
		/// </summary>
		private static string GetReplaceToken(string property) => "{" + property + "}";
	}
}

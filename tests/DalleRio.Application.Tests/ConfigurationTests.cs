/*
 * Tests the host configuration chain built by the library's ConfigureAppConfiguration overloads,
 * plus the environment presets. A temporary content root gets one JSON file per file source, while
 * environment variables, command-line arguments and an in-memory delegate supply three more.
 * Reading every key afterwards shows which source won. It also checks that the application name
 * must contain a dot and that each preset renders JSON holding its own values.
 */
using System.Text.Json;
using DalleRio.Application.Environments;
using DalleRio.Application.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Xunit;
using Preset = DalleRio.Application.Environments.Environment;

namespace DalleRio.Application.Tests;

public class ConfigurationTests
{
    // Source i sets the keys K{i} to K8, so K{i} keeps the value of source i only when every later
    // source wins over it.
    private static readonly string[] Sources =
    {
        "appsettings.json", "appsettings.Test.json", "config/global.appsettings.json", "config/connect.appsettings.json",
        "config/connect.client.appsettings.json", "environment", "arguments", "delegate", "appsettings.local.json"
    };

    /// <summary>
    /// Source i sets keys K{i} through K8. For example, Keys(6) gives K6, K7 and K8, each with the
    /// value "arguments".
    /// </summary>
    private static Dictionary<string, string> Keys(int source) =>
        Enumerable.Range(source, Sources.Length - source).ToDictionary(i => $"DalleRioTest:K{i}", _ => Sources[source]);

    /// <summary>
    /// The application name goes in through host configuration, so it is already set when the app
    /// configuration is assembled.
    /// </summary>
    private static IHostBuilder Builder(string root, string applicationName) => Host.CreateDefaultBuilder()
        .UseContentRoot(root)
        .UseEnvironment("Test")
        .ConfigureHostConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string> { [HostDefaults.ApplicationKey] = applicationName }));

    [Fact]
    public void HostLoadsTheConfigurationChainInOrder()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "config"));
        // Sources 5 to 7 are not files; each of the other sources is written as
        // {"DalleRioTest":{"K{i}":...}}.
        foreach (var source in new[] { 0, 1, 2, 3, 4, 8 })
        {
            var json = JsonSerializer.Serialize(Keys(source).ToDictionary(i => i.Key.Split(':')[1], i => i.Value));
            File.WriteAllText(Path.Combine(root, Sources[source]), $"{{\"DalleRioTest\":{json}}}");
        }
        // The environment provider reads a double underscore as the ":" separator.
        Keys(5).ForEach(i => System.Environment.SetEnvironmentVariable(i.Key.Replace(":", "__"), i.Value));
        // Console output is captured: the test expects K7 to be written, but never with the
        // delegate's value.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            using var host = Builder(root, "DalleRio.Connect.Client")
                .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(Keys(7)),
                    Keys(6).Select(i => $"--{i.Key}={i.Value}").ToArray())
                .Build();
            var configuration = host.Services.GetService(typeof(IConfiguration)) as IConfiguration;

            // Each K{i} must equal Sources[i], so every later source overrides the earlier ones.
            // K8 is set by all nine sources and ends as "appsettings.local.json", above even the
            // arguments and the delegate.
            Assert.Equal(Sources, Enumerable.Range(0, Sources.Length).Select(i => configuration[$"DalleRioTest:K{i}"]));
            Assert.Contains("K7=", output.ToString());
            Assert.DoesNotContain("=delegate", output.ToString());
        }
        finally
        {
            Console.SetOut(console);
            // Clearing the variables keeps them from reaching other tests in the process.
            Keys(5).ForEach(i => System.Environment.SetEnvironmentVariable(i.Key.Replace(":", "__"), null));
        }
    }

    [Fact]
    public void ApplicationNameNeedsADot()
    {
        // "Plain" has no dot, so Build throws.
        Assert.Throws<InvalidOperationException>(() => Builder(Path.GetTempPath(), "Plain").ConfigureAppConfiguration().Build());
    }

    [Fact]
    public void EnvironmentPresetsGiveValidJson()
    {
        foreach (var identifier in Enum.GetValues<EnvironmentIdentifiers>())
        {
            var preset = Preset.Get(identifier);
            using var json = JsonDocument.Parse(preset.ToJsonStream());

            Assert.Equal(identifier, preset.EnvironmentIdentifier);
            Assert.Equal(preset.IdentityAuthority, json.RootElement.GetProperty("Identity").GetProperty("Authority").GetString());
            Assert.Equal(int.Parse(preset.RabbitPortNumber), json.RootElement.GetProperty("RabbitMQ").GetProperty("port").GetInt32());
            // The port is a string on the preset but a number in the JSON, and a null virtual host
            // is written as an empty string.
            Assert.Equal(preset.RabbitVirtualHost ?? "", json.RootElement.GetProperty("RabbitMQ").GetProperty("virtualHost").GetString());
        }

        // An unknown identifier falls back to the Development preset.
        Assert.Same(Preset.Development, Preset.Get((EnvironmentIdentifiers)99));
        // Known placeholders such as {AdminUrl} are replaced, while unknown ones such as {Other}
        // are left as written.
        Assert.Equal($"{Preset.WestEurope.AdminUrl}|{{Other}}", new StreamReader(Preset.WestEurope.ToJsonStream("{AdminUrl}|{Other}")).ReadToEnd());
    }
}

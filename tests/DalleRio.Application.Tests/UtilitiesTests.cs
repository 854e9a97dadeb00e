/*
 * Exercises utility helpers: AutoReplacer text templating, colour extraction from base64 PNG data
 * URIs plus parsing of colour strings, string encryption, the ParallelTasks runner, the random
 * string generator, and string compression. The replacer and generator are resolved from a scoped
 * provider built from BindingTests' service registrations. The other helpers are static, or are
 * created directly with new. Each test builds its own inputs, so no state is shared between tests.
 */
using System.Collections.Concurrent;
using DalleRio.Application.Extensions;
using DalleRio.Application.Utilities;
using DalleRio.Application.Utilities.Random;
using Microsoft.Extensions.DependencyInjection;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace DalleRio.Application.Tests;

public class UtilitiesTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own scope and scoped
    /// services are not shared.
    /// </summary>
    private readonly IServiceProvider _provider = BindingTests.Services().BuildServiceProvider().CreateScope().ServiceProvider;

    [Fact]
    public void AutoReplacerReplacesPropertyPathsAndPairs()
    {
        // Object properties become lower-case dotted keys starting with $, so nested members are
        // reached as $customer.address.city; explicit pairs can sit alongside them.
        var replacer = _provider.GetRequiredService<IAutoReplacer>()
            .With(new { Customer = new { Name = "Ann", Address = new { City = "Oslo" } }, Total = 12 })
            .With("$extra", "!");

        Assert.Equal("Dear Ann from Oslo: 12!", replacer.Replace("Dear $customer.name from $customer.address.city: $total$extra"));
        // Adding a key that already exists throws, whether it comes from a pair or from an
        // object's property.
        Assert.Throws<InvalidOperationException>(() => replacer.With("$total", "1"));
        Assert.Throws<InvalidOperationException>(() => replacer.With(new { Total = 1 }));

        var parent = new ExtensionTests.Sample { Name = "p", Child = new ExtensionTests.Sample { Name = "c" } };
        // The child points back to its parent, making a cycle that the replacer has to walk
        // through without looping forever.
        parent.Child.Child = parent;
        var withNulls = new AutoReplacer().With(new { Missing = (ExtensionTests.Sample)null, Note = (string)null, Rank = (int?)null }).With(parent);
        // Null properties are replaced by empty text, and $children.count is expected to give 0.
        Assert.Equal("[][] p c 0", withNulls.Replace("[$note][$rank] $name $child.name $children.count"));
    }

    [Fact]
    public void AutoReplacerCopiesAndTakesKeyGenerators()
    {
        var original = new AutoReplacer().With("$a", "1");
        // A copy is independent: keys added to it do not reach the original, and unknown keys such
        // as $b stay in the text as they are.
        var copy = original.Copy().With("$b", "2");

        Assert.Equal("1 $b", original.Replace("$a $b"));
        Assert.Equal("1 2", copy.Replace("$a $b"));

        // The generator receives the parent chain and the property; this one ignores the parents,
        // so the nested Other is reached as {Other} with no path.
        var custom = new AutoReplacer().WithKeyGenerator((parents, property) => $"{{{property.Name}}}");
        Assert.Equal("x y", custom.With(new { Name = "x", Inner = new { Other = "y" } }).Replace("{Name} {Other}"));
        // A generator that returns the same key for every property turns the second property into
        // a duplicate, which throws.
        Assert.Throws<InvalidOperationException>(() => new AutoReplacer().WithKeyGenerator((_, p) => "{key}").With(new { A = 1, B = 2 }));
    }

    /// <summary>
    /// Builds a PNG one pixel high from the given colours, left to right, and wraps it as the
    /// base64 data URI that ExtractColors takes.
    /// </summary>
    private static string Base64Png(params Rgb24[] pixels)
    {
        using var image = new Image<Rgb24>(pixels.Length, 1);
        for (var x = 0; x < pixels.Length; x++) image[x, 0] = pixels[x];
        using var stream = new MemoryStream();
        image.SaveAsPng(stream);
        return "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
    }

    [Fact]
    public void ColorExtractorFindsColorsAndParsesColorStrings()
    {
        var red = new Rgb24(200, 0, 0);
        var blue = new Rgb24(0, 0, 200);
        var image = Base64Png(red, red, blue, new Rgb24(255, 255, 255), new Rgb24(0, 0, 0));

        // White and black are left out, and the base is the mean of the three coloured pixels: red
        // (200+200+0)/3 = 133 and blue (0+0+200)/3 = 66 after truncation.
        var (baseColor, secondaryColors) = ColorExtractor.ExtractColors(image, 1);
        Assert.Equal(new Rgb24(133, 0, 66), baseColor);
        Assert.Single(secondaryColors);
        // When only white and black are present, the base comes out black.
        Assert.Equal(new Rgb24(0, 0, 0), ColorExtractor.ExtractColors(Base64Png(new Rgb24(255, 255, 255), new Rgb24(0, 0, 0)), 2).baseColor);
        var mostlyRed = Base64Png(Enumerable.Repeat(red, 9).Append(blue).ToArray());
        // Repeated 100 times, so any run-to-run variation in the result would show up.
        for (var run = 0; run < 100; run++)
        {
            Assert.Equal(red, ColorExtractor.ExtractColors(mostlyRed, 2).baseColor);
        }

        // Hex with six or eight digits is accepted with alpha dropped, and rgb, rgba and bare
        // comma lists take their first three numbers.
        Assert.Equal(new Rgb24(255, 128, 0), ColorExtractor.ConvertToRgb24("#FF8000"));
        Assert.Equal(new Rgb24(255, 128, 0), ColorExtractor.ConvertToRgb24("#ff800080"));
        Assert.Equal(new Rgb24(1, 2, 3), ColorExtractor.ConvertToRgb24("rgb(1, 2, 3)"));
        Assert.Equal(new Rgb24(1, 2, 3), ColorExtractor.ConvertToRgb24("rgba(1,2,3,0.5)"));
        Assert.Equal(new Rgb24(4, 5, 6), ColorExtractor.ConvertToRgb24("4, 5, 6, 1"));
        // Colour names, three-digit hex, and too few or too many components throw FormatException.
        foreach (var invalid in new[] { "blue", "#FFF", "rgb(1,2)", "1,2,3,4,5" })
        {
            Assert.Throws<FormatException>(() => ColorExtractor.ConvertToRgb24(invalid));
        }
    }

    [Fact]
    public void EncryptionRoundTrips()
    {
        var encrypted = EncryptionUtilities.Encrypt("key", "Grüße, 42");

        // The ciphertext must differ from plain base64 of the UTF-8 bytes, and decrypting with the
        // same key restores the text, non-ASCII characters included.
        Assert.NotEqual(Convert.ToBase64String("Grüße, 42"u8.ToArray()), encrypted);
        Assert.Equal("Grüße, 42", EncryptionUtilities.Decrypt("key", encrypted));
    }

    [Fact]
    public async Task ParallelTasksRunTogetherAndRouteErrors()
    {
        var results = new ConcurrentBag<int>();
        var errors = new ConcurrentBag<Exception>();
        var pending = new TaskCompletionSource<int>();

        // The first Add sends both results to the bag. The second sends its exception to its error
        // handler. The third's AggregateException reaches the handler as its inner
        // TimeoutException.
        var run = ParallelTasks.Add(new[] { pending.Task, Task.FromResult(2) }, results.Add)
            .Add(Task.FromException<int>(new InvalidOperationException("own")), results.Add, errors.Add)
            .Add(Task.FromException(new AggregateException(new TimeoutException())), errors.Add)
            .RunAsync();
        // RunAsync waits for all registered tasks, so it cannot finish while one is still pending.
        Assert.False(run.IsCompleted);
        pending.SetResult(1);
        await run;

        Assert.Equal(new[] { 1, 2 }, results.Order());
        Assert.Equal(new[] { "InvalidOperationException", "TimeoutException" }, errors.Select(i => i.GetType().Name).Order());

        Exception routed = null;
        // With no per-task handler, the error goes to the handler given to RunAsync; with no
        // handler at all, RunAsync rethrows it.
        await ParallelTasks.Add(Task.FromException(new ArgumentException("shared"))).RunAsync(e => routed = e);
        Assert.IsType<ArgumentException>(routed);
        await Assert.ThrowsAsync<ArgumentException>(() => ParallelTasks.Add(Task.FromException<int>(new ArgumentException())).RunAsync());
    }

    [Fact]
    public void RandomStringsFollowTheOptions()
    {
        var generator = _provider.GetRequiredService<IRandomStringGenerator>();

        // Defaults: at least 16 characters with 8 or more distinct ones, including upper case,
        // lower case, a digit and one of the listed symbols.
        var password = generator.Generate();
        Assert.True(password.Length >= 16 && password.Distinct().Count() >= 8);
        Assert.Contains(password, char.IsUpper);
        Assert.Contains(password, char.IsLower);
        Assert.Contains(password, char.IsDigit);
        Assert.Contains(password, "!@$?_-".Contains);

        // The two numbers set the minimum length and the minimum count of distinct characters.
        var longer = generator.Generate(40, 20);
        Assert.True(longer.Length >= 40 && longer.Distinct().Count() >= 20);
        // MustContainDigits alone gives only digits, and Must or Can flags on letters allow both
        // cases at an exact length of 5.
        Assert.Matches("^[0-9]{16,}$", generator.Generate(StringGeneratorOptions.MustContainDigits));
        Assert.Matches("^[A-Za-z]{5}$", generator.Generate(5, 1, StringGeneratorOptions.MustContainUpperCase | StringGeneratorOptions.CanContainLowerCase));
        // Even with no flags set, digits are produced.
        Assert.Contains(generator.Generate(4, 1, default), char.IsDigit);
        Assert.DoesNotContain(generator.Generate(200, 1, StringGeneratorOptions.CanContainUpperCase | StringGeneratorOptions.CanContainLowerCase), "Il".Contains);
    }

    [Fact]
    public void CompressionRoundTrips()
    {
        var text = string.Concat(Enumerable.Repeat("Grüße aus der Küche. ", 50));
        // Fifty copies of one sentence compress well, so the bytes are fewer than the text's
        // characters, and the round trip must restore the non-ASCII text.
        var compressed = text.Compress();

        Assert.True(compressed.Length < text.Length);
        Assert.Equal(text, compressed.Decompress());
        // Empty and null input give an empty byte array, and an empty array decompresses to an
        // empty string.
        Assert.Empty(string.Empty.Compress());
        Assert.Empty(((string)null).Compress());
        Assert.Equal(string.Empty, Array.Empty<byte>().Decompress());
    }
}

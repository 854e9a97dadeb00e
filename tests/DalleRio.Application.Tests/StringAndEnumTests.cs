/*
 * Pins the behaviour of the string and enum extension helpers: null and whitespace checks with
 * fallbacks, truncation, casing and format helpers, a deterministic hash, AMQP-style routing-key
 * patterns, argument guards, and enum text taken from attributes. In Fruit, GreenApple carries
 * Description, Display and StringValue attributes and Pear carries none. Each enum helper is
 * therefore checked both with its attribute and with its fallback.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Xunit;

namespace DalleRio.Application.Tests;

public enum Fruit
{
    [Description("Red apple")]
    [Display(Name = "Apple!")]
    [StringValue("apl")]
    GreenApple,
    Pear
}

public class StringAndEnumTests
{
    [Fact]
    public void StringHelpers()
    {
        Assert.True(((string)null).IsNullOrEmpty());
        Assert.False("a".IsNullOrEmpty());
        Assert.True(" ".IsNullOrWhiteSpace());
        Assert.False(" ".IsNotNullOrWhiteSpace());
        Assert.Equal("b", ((string)null).NullAs("b"));
        Assert.Equal("b", "".NullOrEmptyAs("b"));
        Assert.Equal("b", " ".NullOrWhitespaceAs("b"));
        Assert.Equal("a", "a".NullOrWhitespaceAs("b"));
        // Truncate keeps the first 3 characters and appends the suffix; a string within the limit,
        // like "re", comes back without the suffix.
        Assert.Equal("rec...", "receipt".Truncate(3, "..."));
        Assert.Equal("rec", "receipt".Truncate(3));
        Assert.Equal("re", "re".Truncate(3, "..."));
        // A run of capitals stays together and is split only before the capital that starts a
        // lowercase word.
        Assert.Equal("HTML Parser", "HTMLParser".SplitCamelCase());
        Assert.Equal("order Id", "orderId".SplitCamelCase());
        Assert.Equal("order", "Order".FirstCharacterToLower());
        // A first character with no lower-case form is returned unchanged.
        Assert.Equal(" ", " ".FirstCharacterToLower());
        Assert.Equal("a-1", "{0}-{1}".With("a", 1));
        // Fixed expected values require the hash to be the same in every process, which
        // string.GetHashCode does not promise on .NET.
        Assert.Equal(-320589142, "abc".GetDeterministicHashCode());
        Assert.Equal(757602046, "".GetDeterministicHashCode());
    }

    [Fact]
    public async Task AmqpPatterns()
    {
        // A star becomes a capture of one segment without dots, the literal dot is escaped, and
        // the pattern is anchored at both ends; null gives a pattern that matches only the empty
        // string.
        Assert.Equal(@"^order\.([^.]+)$", "order.*".ToAMQPPattern());
        Assert.Equal("^$", ((string)null).ToAMQPPattern());
        // Because of the anchors, a key lacking the dot separator does not match, even when its
        // text starts or ends like the pattern.
        Assert.False("storeSettings1".IsAMQPMatch("store.*"));
        Assert.False("product1price".IsAMQPMatch("*.price"));
        // Parentheses, question marks and equals signs in a pattern are matched literally.
        Assert.True("price(2).eur".IsAMQPMatch("price(2).*"));
        // A hash sign spans one or more dot-separated segments, while a star spans exactly one.
        Assert.True("order.paid".IsAMQPMatch("order.#"));
        // Runs on a worker with a 5-second limit, so a pattern with a hash sign that cannot match
        // a long key must fail quickly and not hang.
        Assert.False(await Task.Run(() => ("order." + Guid.NewGuid().ToString("N")).IsAMQPMatch("order.#.paid")).WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.True("order.paid".IsAMQPMatch("order.*"));
        Assert.False("order.paid.cash".IsAMQPMatch("order.*"));
        Assert.True("order.paid.cash".IsAMQPMatch("order.#"));
        Assert.True("order.paid".IsAMQPMatch("*.paid"));
        Assert.False("orders.paid".IsAMQPMatch("order.paid"));
        Assert.True("price(2)".IsAMQPMatch("price(2)"));
        Assert.True("orders?store=1".IsAMQPMatch("orders?store=1"));
        // A null key and a null pattern give false rather than an exception.
        Assert.False(((string)null).IsAMQPMatch(null));
    }

    [Fact]
    public void ThrowIfNullOrEmptyAndWhitespace()
    {
        // Null throws ArgumentNullException, empty throws ArgumentException saying "can not be
        // empty", and valid text returns without throwing.
        Assert.Throws<ArgumentNullException>(() => ((string)null).ThrowIfNullOrEmpty("p"));
        Assert.Contains("can not be empty", Assert.Throws<ArgumentException>(() => "".ThrowIfNullOrEmpty("p")).Message);
        "abc".ThrowIfNullOrEmpty("p");

        Assert.Throws<ArgumentNullException>(() => ((string)null).ThrowIfNullOrWhitespace("p"));
        Assert.Contains("can not be empty", Assert.Throws<ArgumentException>(() => "".ThrowIfNullOrWhitespace("p")).Message);
        // Text made only of spaces fails with a message about whitespace, while text with
        // surrounding spaces passes.
        Assert.Contains("whitespace", Assert.Throws<ArgumentException>(() => "   ".ThrowIfNullOrWhitespace("p")).Message);
        " abc ".ThrowIfNullOrWhitespace("p");
    }

    [Fact]
    public void EnumHelpers()
    {
        // Description and Display attributes give the text when present, otherwise the member name
        // is used.
        Assert.Equal("Red apple", Fruit.GreenApple.ToDescription());
        Assert.Equal("Pear", Fruit.Pear.ToDescription());
        Assert.Equal("Apple!", Fruit.GreenApple.GetDisplayName());
        Assert.Equal("Pear", Fruit.Pear.GetDisplayName());
        Assert.Equal("apl", Fruit.GreenApple.GetStringValue());
        // Without a StringValue attribute the result is an empty string, not the member name.
        Assert.Equal(string.Empty, Fruit.Pear.GetStringValue());
        // Parsing ignores case, and an unknown name throws ArgumentException.
        Assert.Equal(Fruit.GreenApple, "greenapple".ToEnum<Fruit>());
        Assert.Throws<ArgumentException>(() => "plum".ToEnum<Fruit>());
        Assert.True(Fruit.Pear.IsAnyOf(Fruit.GreenApple, Fruit.Pear));
        Assert.False(Fruit.Pear.IsAnyOf(Fruit.GreenApple));
        // A capital inside a word adds a dash before it and everything is lower-cased, so a space
        // before a capital yields two dashes; Undashify turns dashed text back into PascalCase.
        Assert.Equal("green-apple", Fruit.GreenApple.Dashify());
        Assert.Equal("dalle--rio", "Dalle Rio".Dashify());
        Assert.Equal("GreenApple", "green-apple".Undashify());
        Assert.Equal("Pear", Fruit.Pear.Undashify());
        Assert.Equal("DalleRio.Application.Tests.Fruit.GreenApple", Fruit.GreenApple.GetFullyQualifiedName());
    }
}

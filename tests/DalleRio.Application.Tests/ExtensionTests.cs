/*
 * Checks the helper extensions in DalleRio.Extensions.Lambda by example: sequence and LINQ
 * helpers, conditional list building, object and reflection helpers, Newtonsoft JSON, phone
 * numbers and file lookup. Many assertions pin down the null cases, which differ from helper to
 * helper. Some helpers treat a null sequence as empty, while others return null or false. Sample
 * has a private field, a private property and self-typed child members for the reflection helpers
 * and the property walk to find.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using DalleRio.Extensions.Lambda;
using Newtonsoft.Json;
using Xunit;

namespace DalleRio.Application.Tests;

public class ExtensionTests
{
    [Description("sample")]
    public class Sample
    {
        private readonly int _secret = 7;
        private string Hidden { get; set; } = "h";
        public string Name { get; set; } = "n";
        public Sample Child { get; set; }
        public List<Sample> Children { get; set; } = new();
    }

    public class Payload
    {
        public int Field;
        public Type Kind { get; set; }
    }

    [Fact]
    public async Task EnumerableHelpers()
    {
        List<int> none = null;
        var items = new List<int> { 1, 2, 3 };

        // A null list is not empty to IsEmpty, and None returns false for it, while IsNullOrEmpty
        // and DoesNotContain treat null as having nothing.
        Assert.False(none.IsEmpty());
        Assert.True(new List<int>().IsEmpty());
        Assert.False(none.None(i => i > 0));
        Assert.True(items.None(i => i > 3));
        Assert.Null(new List<int>().EmptyAsNull());
        Assert.Same(items, items.EmptyAsNull());
        Assert.True(none.IsNullOrEmpty());
        Assert.False(none.IsNotNullOrEmpty());
        Assert.True(none.DoesNotContain(_ => true));
        Assert.False(none.DoesContain(_ => true));
        Assert.True(items.DoesContain(i => i == 2));
        // Filter applies the predicate only when the query is not null; a null query returns the
        // items unfiltered, and a null source gives null.
        Assert.Equal(new[] { 2 }, items.Filter("2", (i, query) => i.ToString() == query));
        Assert.Equal(items, items.Filter(null, (_, _) => false));
        Assert.Null(none.Filter("2", (_, _) => true));

        ((IEnumerable<int>)items).ForEach(items.Add);
        // Adding to the list while ForEach walks it does not throw, and the new items are not
        // visited, so the three originals are appended once.
        Assert.Equal(new[] { 1, 2, 3, 1, 2, 3 }, items);

        var visited = new ConcurrentBag<int>();
        // Twenty items run with a degree of 3. The order is not fixed, so the bag is sorted before
        // comparing, and every item must appear once.
        await Enumerable.Range(1, 20).ParallelForEachAsync(async i =>
        {
            await Task.Yield();
            visited.Add(i);
        }, 3);
        Assert.Equal(Enumerable.Range(1, 20), visited.Order());

        // Added items are those in the new sequence but not the old, and deleted items the
        // reverse: {1,2} to {2,4} adds 4 and deletes 1.
        Assert.Equal(new[] { 4 }, new[] { 1, 2 }.GetAddedItems(new[] { 2, 4 }));
        Assert.Equal(new[] { 1 }, new[] { 1, 2 }.GetDeletedItems(new[] { 2, 4 }));
        Assert.Equal(new[] { 1, 2 }, await new[] { Task.FromResult(1), Task.FromResult(2) }.ToListAsync());
        var started = 0;
        // started ends at 2, so each task is created once while the list is built.
        Assert.Equal(new[] { 1, 2 }, await new[] { 1, 2 }.Select(i =>
        {
            started++;
            return Task.FromResult(i);
        }).ToListAsync());
        Assert.Equal(2, started);
        Assert.Equal(new[] { "1" }, await Task.FromResult<IEnumerable<int>>(new[] { 1 }).SelectAsync(i => i.ToString()));
    }

    [Fact]
    public void LinqListAndPairHelpers()
    {
        var items = new[] { 3, 1, 2 };
        var pairs = new[] { (1, "b"), (1, "a"), (0, "c") };
        int[] none = null;

        // WhereIf filters only when the flag is true, for both IQueryable and IEnumerable.
        Assert.Equal(new[] { 3 }, items.AsQueryable().WhereIf(true, i => i > 2));
        Assert.Equal(items, items.AsQueryable().WhereIf(false, i => i > 2));
        Assert.Equal(new[] { 3 }, items.WhereIf(true, i => i > 2));
        Assert.Equal(new[] { 1, 2, 3 }, items.OrderByIf(true, i => i));
        Assert.Equal(items, items.OrderByIf(false, i => i));
        Assert.Equal(new[] { 3, 2, 1 }, items.OrderByDescendingIf(true, i => i));
        // (1,"b") and (1,"a") tie on Item1, so the secondary order decides: ascending gives "cab"
        // and descending "cba". In the queryable case below, the false ThenByIf is skipped.
        Assert.Equal("cab", string.Concat(pairs.OrderBy(i => i.Item1).ThenByIf(true, i => i.Item2).Select(i => i.Item2)));
        Assert.Equal("cba", string.Concat(pairs.OrderBy(i => i.Item1).ThenByDescendingIf(true, i => i.Item2).Select(i => i.Item2)));
        Assert.Equal("cba", string.Concat(pairs.AsQueryable().OrderBy(i => i.Item1).ThenByIf(false, i => i.Item2)
            .ThenByDescendingIf(true, i => i.Item2).Select(i => i.Item2)));
        Assert.Equal(new[] { 6, 2, 4 }, items.SelectIf(true, i => i * 2));
        // A false condition gives null rather than the source, unless a fallback is passed, as two
        // lines below.
        Assert.Null(items.SelectIf(false, i => i * 2));
        Assert.Null(items.SelectIf(s => s.Count() > 5, i => i));
        Assert.Empty(items.SelectIf(s => s.Count() > 5, i => i, Enumerable.Empty<int>()));
        Assert.Empty(none.NullAsEnumerable());
        Assert.Equal(new[] { 9 }, Array.Empty<int>().WhenNullOrEmpty(new[] { 9 }));
        Assert.Equal(new[] { 9 }, none.WhenNull(new[] { 9 }));
        // WhenEmpty leaves null as null, WhenNull replaces only null, and WhenNullOrEmpty replaces
        // both.
        Assert.Null(none.WhenEmpty(new[] { 9 }));
        Assert.Equal(new[] { 9 }, Array.Empty<int>().WhenEmpty(new[] { 9 }));
        Assert.Null(Array.Empty<int>().AnyAsListOrNull());
        // Each matching element is swapped: {3,1,2} becomes {3,9,2}.
        Assert.Equal(new[] { 3, 9, 2 }, items.Replace(i => i == 1, 9));
        // Out returns the source itself and passes the computed value through the out variable.
        Assert.Same(items, items.Out(i => i.Length, out var length));
        Assert.Equal(3, length);

        var factoryCalls = 0;
        IList<int> list = new List<int>();
        // Only 1, 4 and 5 are added, and a null range with a true flag adds nothing. factoryCalls
        // still ends at 2, although both factory overloads have false conditions.
        list.AddIf(1, true).AddIf(2, false).AddIf(() => ++factoryCalls, false)
            .AddRangeIf(new[] { 4, 5 }, true).AddRangeIf(() => new[] { ++factoryCalls }, false).AddRangeIf((IEnumerable<int>)null, true);
        Assert.Equal(new[] { 1, 4, 5 }, list);
        Assert.Equal(2, factoryCalls);

        Assert.Equal(1, KeyValuePairExtensions.ToDictionary(new[] { KeyValuePair.Create("a", 1) })["a"]);
        // A duplicate key throws ArgumentException.
        Assert.Throws<ArgumentException>(() => KeyValuePairExtensions.ToDictionary(new[] { KeyValuePair.Create("a", 1), KeyValuePair.Create("a", 2) }));
    }

    [Fact]
    public void ObjectAndReflectionHelpers()
    {
        var sample = new Sample { Child = new Sample { Name = "c" }, Children = { new Sample { Name = "k" } } };

        Assert.True(((int?)null).IsNull());
        Assert.True(5.IsNotNull());
        Assert.Throws<ArgumentNullException>(() => ((Sample)null).ThrowIfNull("sample"));
        Assert.Equal("n", sample.NotNullAs(i => i.Name));
        Assert.Equal("x", ((Sample)null).NotNullAs(i => i.Name, "x"));
        Assert.Single(sample.AsList());
        Assert.Empty(((Sample)null).AsList());
        // GetPrivateField throws for an unknown name, while the property getters below return the
        // type's default (null or 0).
        Assert.Equal(7, sample.GetPrivateField<int>("_secret"));
        Assert.Throws<ArgumentException>(() => sample.GetPrivateField("missing"));
        Assert.Equal("h", sample.GetPrivatePropertyValue<Sample, string>("Hidden"));
        Assert.Null(sample.GetPropertyValue<Sample, string>("Missing"));
        Assert.Equal(0, sample.GetPropertyValue<Sample, int>("Missing"));
        Assert.Equal(0, sample.GetPrivatePropertyValue<Sample, int>("Missing"));
        sample.SetPropertyValue("Name", "m");
        Assert.Equal("m", sample.GetPropertyValue<Sample, string>("Name"));
        sample.SetPropertyValueAsNull("Name");
        Assert.Null(sample.Name);
        sample.SetPropertyValue(i => i.Name, "l");
        Assert.Equal("l", sample.GetPropertyValue(i => i.Name));

        // This makes a cycle through Child. The string walk still reaches Child and the Children
        // items, upper-casing "l", "c" and "k", and it finishes.
        sample.Child.Child = sample;
        sample.ForEachProperty<string>(i => i.SetValue(i.GetValue()?.ToUpper()));
        Assert.Equal(new[] { "L", "C", "K" }, new[] { sample.Name, sample.Child.Name, sample.Children[0].Name });

        Assert.Equal("sample", typeof(Sample).GetCustomAttributes<DescriptionAttribute>().Single().Description);
        Assert.True(sample.HasAttribute<DescriptionAttribute>());
        Assert.Empty(sample.GetAttributes<ObsoleteAttribute>());
        Assert.True(((Sample)null).As(i => i is null));
        // The name includes the declaring type: "ExtensionTests.Sample".
        Assert.Equal("ExtensionTests.Sample", typeof(Sample).GetRequestName());
        // Reference types and Nullable<T> count as nullable, but plain int does not.
        Assert.True(typeof(string).IsNullable());
        Assert.True(typeof(int?).IsNullable());
        Assert.False(typeof(int).IsNullable());
        Assert.Equal("sample", typeof(Sample).GetAttribute<DescriptionAttribute>().Description);
        Assert.False(typeof(Payload).HasAttribute<DescriptionAttribute>());

        var calls = new HashSet<string>();
        // The action overloads return the value unchanged and run only on true conditions, so
        // "func" is never added. The function overloads below return the result when the predicate
        // holds, or else the original value.
        Assert.Equal(5, 5.If(true, _ => calls.Add("bool")).If(() => false, _ => calls.Add("func")).If(i => i > 3, _ => calls.Add("predicate")));
        Assert.Equal(10, 5.If<int>(i => i > 3, i => i * 2));
        Assert.Equal(5, 5.If<int>(i => i > 9, i => i * 2));
        Assert.Equal(new[] { "bool", "predicate" }, calls);

        Assert.False(((bool?)null).NullAsFalse());
        Assert.True(((bool?)null).NullAsTrue());
        Assert.False(((bool?)false).NullAsTrue());
        // Or and And short-circuit, so the throwing lambdas never run.
        Assert.True(true.Or(() => throw new InvalidOperationException()));
        Assert.False(false.And(() => throw new InvalidOperationException()));
        Assert.True(false.Or(true));
        Assert.False(true.And(false));
        // Guid.Empty counts as empty, the same as null.
        Assert.True(((Guid?)Guid.Empty).IsNullOrEmpty());
        Assert.True(((Guid?)null).IsNullOrEmpty());
        Assert.True(((Guid?)Guid.NewGuid()).IsNotNullOrEmpty());
    }

    [Fact]
    public void JsonHelpers()
    {
        var sample = new Sample { Name = "a" };
        var json = sample.ToJson();

        // Only public properties are written, compact and with nulls; neither _secret nor Hidden
        // appears.
        Assert.Equal("{\"Name\":\"a\",\"Child\":null,\"Children\":[]}", json);
        Assert.Equal("a", json.FromJson<Sample>().Name);
        Assert.Contains(System.Environment.NewLine, new Sample().ToJson(Formatting.Indented));
        var ignoreNulls = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        Assert.DoesNotContain("Child\"", new Sample().ToJson(ignoreNulls));
        // The unknown "Extra" member is ignored.
        Assert.Equal("b", "{\"Name\":\"b\",\"Extra\":1}".FromJson<Sample>(ignoreNulls).Name);
        // The JSON is cut to the given length: the first 9 characters are {"Name":". A larger
        // limit returns the whole string, and a negative one throws.
        Assert.Equal("{\"Name\":\"", sample.ToJsonWithMaxLenght(9));
        Assert.Equal(json, sample.ToJsonWithMaxLenght(1000));
        Assert.Throws<ArgumentOutOfRangeException>(() => sample.ToJsonWithMaxLenght(-1));

        // The dump is indented, so a space follows each colon, and a Type value is written as its
        // assembly-qualified name.
        var dump = new Payload { Field = 4, Kind = typeof(int) }.DumpToJson();
        Assert.Contains("\"Field\": 4", dump);
        Assert.Contains(typeof(int).AssemblyQualifiedName!, dump);
    }

    [Fact]
    public async Task PhoneNumbersAndFiles()
    {
        // A national number becomes international form using the region: "030 1234567" in DE gives
        // "+49301234567". A number already starting with + is returned unchanged, and unparsable
        // text is returned as given.
        Assert.Equal("+49301234567", "030 1234567".FormatPhoneNumber("DE"));
        Assert.Equal("+31 6 12345678", "+31 6 12345678".FormatPhoneNumber("DE"));
        Assert.Equal("not a number", "not a number".FormatPhoneNumber("NL"));
        Assert.True("0612345678".IsValidPhoneNumber("NL"));
        Assert.True("+31612345678".IsValidPhoneNumber());
        Assert.False("12".IsValidPhoneNumber("NL"));
        Assert.False(((string)null).IsValidPhoneNumber("NL"));
        // The Italian leading 0 is kept after the country code: "+390612345678".
        Assert.Equal("+390612345678", "06 1234 5678".FormatPhoneNumber("IT"));
        Assert.True("06 1234 5678".IsValidPhoneNumber("IT"));
        // A 00 international prefix is accepted as valid for NL.
        Assert.True("0031612345678".IsValidPhoneNumber("NL"));

        // "abc" encodes to "YWJj".
        Assert.Equal("YWJj", await new MemoryStream("abc"u8.ToArray()).ConvertStreamToBase64Async());
        await Assert.ThrowsAsync<ArgumentNullException>(() => ((Stream)null).ConvertStreamToBase64Async());

        var root = Directory.CreateTempSubdirectory();
        var child = root.CreateSubdirectory("child");
        foreach (var path in new[] { root.FullName, child.FullName })
        {
            File.WriteAllText(Path.Combine(path, "dallerio-test.json"), "{}");
        }
        // The search goes upward from child, so the nearest file comes first and the parent's file
        // second.
        Assert.Equal(new[] { child.FullName, root.FullName },
            child.GetFilesIncludingParentDirectories("dallerio-test.json").Select(i => i.DirectoryName));
    }
}

/*
 * Checks that LINQ queries over an empty Item sequence are turned by ToODataQuery into OData
 * filter, orderby, skip and top values, and that ToUrlParameters escapes them into a query string.
 * Only the expression tree matters, never the data. Other tests pin which operators are refused
 * with NotSupportedException, and how WithDefaultQuery fills in a query that is partly set or
 * null.
 */
using System.Globalization;
using DalleRio.Application.Clients.OData;
using DalleRio.Application.Extensions;
using DalleRio.Application.Resources;
using Xunit;

namespace DalleRio.Application.Tests;

public enum ItemStatus
{
    Open,
    Closed
}

public class Address
{
    public string City { get; set; }
}

public class Item : IResource
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public int Age { get; set; }
    public bool Active { get; set; }
    public double Price { get; set; }
    public DateTime Created { get; set; }
    public ItemStatus Status { get; set; }
    public Address Address { get; set; }
}

public class ODataQueryTests
{
    private static IQueryable<Item> Items => Enumerable.Empty<Item>().AsQueryable();

    [Fact]
    public void LinqQueryBecomesODataQueryAndUrlParameters()
    {
        // A captured local: the expected filter shows its value 18, not the variable name.
        var min = 18;
        var query = Items.Where(i => i.Name == "O'Neil" && (i.Age >= min || i.Active))
            .OrderByDescending(i => i.Age).ThenBy(i => i.Name).Skip(10).Take(5).ToODataQuery();

        // A single quote inside a string literal is doubled, and the or-group keeps its
        // parentheses inside the and.
        Assert.Equal("Name eq 'O''Neil' and (Age ge 18 or Active)", query.Filter);
        // OrderByDescending and ThenBy join into one comma-separated list, with desc only on the
        // descending key.
        Assert.Equal("Age desc,Name", query.OrderBy);
        Assert.Equal(10, query.Skip);
        Assert.Equal(5, query.Take);
        // Values are percent-escaped, including quotes, parentheses and the comma, while the $
        // names stay literal; parts are joined by & in the order filter, orderby, skip, top.
        Assert.Equal("$filter=Name%20eq%20%27O%27%27Neil%27%20and%20%28Age%20ge%2018%20or%20Active%29&$orderby=Age%20desc%2CName&$skip=10&$top=5",
            query.ToUrlParameters());
    }

    [Fact]
    public void PredicatesWriteFunctionsPathsAndLiterals()
    {
        var id = Guid.NewGuid();
        var status = ItemStatus.Closed;
        var created = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        var culture = CultureInfo.CurrentCulture;
        // German uses a comma for decimals, so the expected 1.5 shows that literals do not follow
        // the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // String methods become OData functions, and a nested property becomes a slash path.
            Assert.Equal("(contains(Name,'a') or startswith(Name,'b')) and not endswith(Address/City,'c')",
                Items.Where(i => (i.Name.Contains("a") || i.Name.StartsWith("b")) && !i.Address.City.EndsWith("c")).ToODataQuery().Filter);
            // Chained Where calls are joined with and, each one in parentheses; a Guid is written
            // bare and a UTC DateTime in round-trip form ending in Z.
            Assert.Equal($"(Id eq {id}) and (Name ne null) and (Price lt 1.5) and (Created gt 2024-05-06T07:08:09.0000000Z)",
                Items.Where(i => i.Id == id).Where(i => i.Name != null).Where(i => i.Price < 1.5).Where(i => i.Created > created).ToODataQuery().Filter);
            // Enum values, from a captured variable or a constant, are written as quoted member
            // names.
            Assert.Equal("Status eq 'Closed' or Status ne 'Open'",
                Items.Where(i => i.Status == status || i.Status != ItemStatus.Open).ToODataQuery().Filter);
            // A negated comparison is wrapped in parentheses after not, and an explicit == false
            // stays as eq false.
            Assert.Equal("not (Age le 3) and Active eq false",
                Items.Where(i => !(i.Age <= 3) && i.Active == false).ToODataQuery().Filter);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void UnsupportedMethodsAndExpressionsThrow()
    {
        // The message must name the unsupported operator.
        var method = Assert.Throws<NotSupportedException>(() => Items.Where(i => i.Active).Distinct().ToODataQuery());
        Assert.Contains("Distinct", method.Message);
        Assert.Throws<NotSupportedException>(() => Items.Where(i => i.Age + 1 > 2).ToODataQuery());
        var address = new Address();
        // Arithmetic in a predicate and comparing a whole object instead of a scalar member are
        // both refused.
        Assert.Throws<NotSupportedException>(() => Items.Where(i => i.Address == address).ToODataQuery());
    }

    [Fact]
    public void DefaultsFillOnlyWhatIsUnset()
    {
        // Filter and Skip are already set, so the default may fill only OrderBy and Take: Filter
        // stays Active and Skip stays 2, while OrderBy becomes Name and Take 20.
        var query = new ODataQuery { Filter = "Active", Skip = 2 }
            .WithDefaultQuery<Item>(q => q.Where(i => i.Age > 1).OrderBy(i => i.Name).Skip(5).Take(20));

        Assert.Equal("Active", query.Filter);
        Assert.Equal("Name", query.OrderBy);
        Assert.Equal(2, query.Skip);
        Assert.Equal(20, query.Take);
        // A null query is accepted and gives a query built from the default alone.
        Assert.Equal("Age gt 1", ((ODataQuery)null).WithDefaultQuery<Item>(q => q.Where(i => i.Age > 1)).Filter);
        Assert.Equal(string.Empty, new ODataQuery().ToUrlParameters());
        // A query with no parts gives an empty string, and an empty Filter is left out just like
        // an unset one.
        Assert.Equal("$top=3", new ODataQuery { Filter = "", Take = 3 }.ToUrlParameters());
    }
}

/*
 * The OData query options of a request: filter, ordering, skip and take. Translate reads them from
 * a LINQ query's expression tree; ToUrlParameters writes them as a query string.
 */
using System.Globalization;
using System.Linq.Expressions;

namespace DalleRio.Application.Clients.OData
{
    /// <summary>
    /// Mutable holder of the query parts. Each WithDefault method fills a part only while it is
    /// unset and returns the same instance, so defaults can be chained after Translate without
    /// overriding what the LINQ query set.
    /// </summary>
    public class ODataQuery
    {
        public string Filter { get; set; }

        public string OrderBy { get; set; }

        public int? Skip { get; set; }

        public int? Take { get; set; }

        public ODataQuery WithDefaultFilter(string filter)
        {
            if (Filter.IsNullOrEmpty()) Filter = filter;
            return this;
        }

        public ODataQuery WithDefaultOrderBy(string orderBy)
        {
            if (OrderBy.IsNullOrEmpty()) OrderBy = orderBy;
            return this;
        }

        public ODataQuery WithDefaultSkip(int? skip)
        {
            // ??= keeps an existing value, so a Skip of 0 is not replaced by the default.
            Skip ??= skip;
            return this;
        }

        public ODataQuery WithDefaultTake(int? take)
        {
            Take ??= take;
            return this;
        }

        /// <summary>
        /// The parts that are set, in the order $filter, $orderby, $skip, $top; empty when none is.
        /// </summary>
        public string ToUrlParameters()
        {
            // The escape argument is built before AddIf checks its condition, and
            // Uri.EscapeDataString throws on null, hence the empty-string fallback; Filter "Price
            // lt 10" with Take 20 gives $filter=Price%20lt%2010&$top=20.
            var parameters = new List<string>()
                .AddIf($"$filter={Uri.EscapeDataString(Filter ?? string.Empty)}", Filter.IsNotNullOrEmpty())
                .AddIf($"$orderby={Uri.EscapeDataString(OrderBy ?? string.Empty)}", OrderBy.IsNotNullOrEmpty())
                .AddIf($"$skip={Skip}", Skip.HasValue)
                .AddIf($"$top={Take}", Take.HasValue);

            return string.Join("&", parameters);
        }

        /// <summary>
        /// Walks the query's method calls down to its source. Where, OrderBy(Descending),
        /// ThenBy(Descending), Skip and Take are supported; any other method throws.
        /// </summary>
        public static ODataQuery Translate(Expression expression)
        {
            var query = new ODataQuery();
            var filters = new List<string>();
            var orderBy = new List<string>();

            // src.Where(a).OrderBy(b).Take(20) is the call tree Take(OrderBy(Where(src, a), b),
            // 20), so the loop meets the outermost call first and stops at the source, the first
            // node that is not a method call.
            while (expression is MethodCallExpression call)
            {
                var argument = call.Arguments.Count > 1 ? StripQuotes(call.Arguments[1]) : null;

                switch (call.Method.Name)
                {
                    case "Where":
                        var predicate = (LambdaExpression)argument;
                        // Inserting at the front undoes the reverse walk, so filters keep source
                        // order; each Where gets a translator bound to its own lambda parameter.
                        filters.Insert(0, new PredicateTranslator(predicate.Parameters[0]).Translate(predicate.Body));
                        break;
                    case "OrderBy":
                    case "ThenBy":
                        // OrderBy(a).ThenBy(b) is met as ThenBy first, and inserting at the front
                        // yields "a,b".
                        orderBy.Insert(0, GetMemberPath((LambdaExpression)argument));
                        break;
                    case "OrderByDescending":
                    case "ThenByDescending":
                        orderBy.Insert(0, GetMemberPath((LambdaExpression)argument) + " desc");
                        break;
                    case "Skip":
                        query.Skip = Convert.ToInt32(PredicateTranslator.Evaluate(argument));
                        break;
                    case "Take":
                        query.Take = Convert.ToInt32(PredicateTranslator.Evaluate(argument));
                        break;
                    default:
                        throw new NotSupportedException($"The method '{call.Method.Name}' is not supported in an OData query.");
                }

                expression = call.Arguments[0];
            }

            // Two or more Where clauses are parenthesised and joined: Where(a).Where(b) gives "(a)
            // and (b)", while a single filter is written bare.
            query.Filter = filters.Count switch
            {
                0 => null,
                1 => filters[0],
                _ => string.Join(" and ", filters.Select(i => $"({i})"))
            };
            query.OrderBy = orderBy.Any() ? string.Join(",", orderBy) : null;

            return query;
        }

        private static Expression StripQuotes(Expression expression)
        {
            // Queryable methods wrap their lambdas in Quote nodes; unwrapping them lets the cases
            // cast to LambdaExpression.
            while (expression.NodeType == ExpressionType.Quote)
            {
                expression = ((UnaryExpression)expression).Operand;
            }

            return expression;
        }

        private static string GetMemberPath(LambdaExpression keySelector)
        {
            // A key that is not a chain of members off the parameter, such as p => p.Price * 2,
            // gives null and throws.
            return new PredicateTranslator(keySelector.Parameters[0]).GetMemberPath(keySelector.Body)
                ?? throw new NotSupportedException($"The ordering '{keySelector.Body}' is not supported in an OData query.");
        }

        /// <summary>
        /// Writes one lambda body as an OData expression; parts that do not use the lambda's
        /// parameter are evaluated and written as literals.
        /// </summary>
        private class PredicateTranslator : ExpressionVisitor
        {
            /// <summary>
            /// Only these node types are written as operators; arithmetic such as Add is absent, so
            /// a sum that uses the parameter falls through to GetMemberPath and throws.
            /// </summary>
            private static readonly Dictionary<ExpressionType, string> Operators = new()
            {
                [ExpressionType.Equal] = "eq",
                [ExpressionType.NotEqual] = "ne",
                [ExpressionType.GreaterThan] = "gt",
                [ExpressionType.GreaterThanOrEqual] = "ge",
                [ExpressionType.LessThan] = "lt",
                [ExpressionType.LessThanOrEqual] = "le",
                [ExpressionType.AndAlso] = "and",
                [ExpressionType.OrElse] = "or"
            };

            /// <summary>
            /// Instance string methods mapped to OData functions, which take the string first and
            /// the argument second.
            /// </summary>
            private static readonly Dictionary<string, string> StringFunctions = new()
            {
                [nameof(string.Contains)] = "contains",
                [nameof(string.StartsWith)] = "startswith",
                [nameof(string.EndsWith)] = "endswith"
            };

            private readonly ParameterExpression _parameter;
            private bool _usesParameter;

            public PredicateTranslator(ParameterExpression parameter)
            {
                _parameter = parameter;
            }

            /// <summary>
            /// Cases are tried in order: subtrees without the parameter become literals, then
            /// mapped operators, not, string functions and finally a member path.
            /// </summary>
            public string Translate(Expression expression)
            {
                // Comparisons with nullable or enum members compile to Convert nodes, and
                // stripping them lets the cases below and GetMemberPath see the member itself.
                expression = StripConversions(expression);

                if (!UsesParameter(expression))
                {
                    // The subtree is run once at translation time: with a captured limit of 10,
                    // the right side of p.Price < limit is written as 10.
                    return ToLiteral(Evaluate(expression));
                }

                switch (expression)
                {
                    case BinaryExpression binary when Operators.TryGetValue(binary.NodeType, out var @operator):
                        var left = StripConversions(binary.Left);
                        var right = StripConversions(binary.Right);
                        var logical = binary.NodeType is ExpressionType.AndAlso or ExpressionType.OrElse;
                        return $"{TranslateOperand(left, right, logical)} {@operator} {TranslateOperand(right, left, logical)}";
                    case UnaryExpression { NodeType: ExpressionType.Not } unary:
                        // A binary operand that uses the parameter is always parenthesised here:
                        // !(p.Price < 10) gives "not (Price lt 10)".
                        return $"not {TranslateGrouped(unary.Operand, false)}";
                    // Overloads with a second argument, such as StartsWith with a
                    // StringComparison, fail the count check and end in the exception below.
                    case MethodCallExpression call when call.Method.DeclaringType == typeof(string)
                                                        && call.Object is not null && call.Arguments.Count == 1
                                                        && StringFunctions.TryGetValue(call.Method.Name, out var function):
                        return $"{function}({Translate(call.Object)},{Translate(call.Arguments[0])})";
                }

                // A bare member stands for a boolean, so p => p.Active becomes "Active".
                return GetMemberPath(expression)
                       ?? throw new NotSupportedException($"The expression '{expression}' is not supported in an OData query.");
            }

            /// <summary>
            /// Gives the path from the parameter, such as Address/City, or null when the
            /// expression is no such path.
            /// </summary>
            public string GetMemberPath(Expression expression)
            {
                expression = StripConversions(expression);

                if (expression is MemberExpression member)
                {
                    var parent = StripConversions(member.Expression);
                    // This is a reference comparison with the translator's parameter, so a member
                    // of another lambda's parameter or of a captured object yields null.
                    if (parent == _parameter) return member.Member.Name;

                    // Recursion builds the path outward: p.Address.City first gives "Address",
                    // then "Address/City".
                    var parentPath = GetMemberPath(parent);
                    return parentPath is null ? null : $"{parentPath}/{member.Member.Name}";
                }

                return null;
            }

            /// <summary>
            /// A literal compared with an enum member was compiled as its number, so it is turned
            /// back into the enum to be written by name.
            /// </summary>
            private string TranslateOperand(Expression operand, Expression other, bool logical)
            {
                var enumType = Nullable.GetUnderlyingType(other.Type) ?? other.Type;
                if (enumType.IsEnum && !UsesParameter(operand))
                {
                    // When an enum member is compared to an int constant 1, this evaluates 1, and
                    // Enum.ToObject yields the member whose value is 1, which is then written by
                    // name in quotes.
                    var value = Evaluate(operand);
                    return ToLiteral(value is null ? null : Enum.ToObject(enumType, value));
                }

                return TranslateGrouped(operand, logical);
            }

            /// <summary>
            /// Puts an operator operand in parentheses; an operand of and/or only when it is itself
            /// an and/or.
            /// </summary>
            private string TranslateGrouped(Expression operand, bool logical)
            {
                var translated = Translate(operand);
                // Under and/or only a nested and/or is wrapped, so a && (b || c) gives "a and (b
                // or c)" while comparisons inside stay bare; under any other operator every binary
                // that uses the parameter is wrapped.
                var grouped = operand is BinaryExpression binary && UsesParameter(binary)
                              && (!logical || binary.NodeType is ExpressionType.AndAlso or ExpressionType.OrElse);
                return grouped ? $"({translated})" : translated;
            }

            private bool UsesParameter(Expression expression)
            {
                _usesParameter = false;
                Visit(expression);
                return _usesParameter;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // |= keeps true once any node matches; parameters of nested lambdas are other
                // instances and do not count.
                _usesParameter |= node == _parameter;
                return node;
            }

            private static Expression StripConversions(Expression expression)
            {
                while (expression is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } unary)
                {
                    expression = unary.Operand;
                }

                return expression;
            }

            public static object Evaluate(Expression expression)
            {
                return expression is ConstantExpression constant
                    ? constant.Value
                    : Expression.Lambda(expression).Compile().DynamicInvoke();
            }

            private static string ToLiteral(object value)
            {
                // Strings are quoted with single quotes doubled, so O'Brien becomes 'O''Brien'.
                // Guids, dates and numbers go unquoted: dates in round-trip form, numbers in
                // invariant culture, so 1.5m stays 1.5 under any culture. Enums are quoted by
                // name, and a char or other type throws.
                return value switch
                {
                    null => "null",
                    string text => $"'{text.Replace("'", "''")}'",
                    bool boolean => boolean ? "true" : "false",
                    Guid guid => guid.ToString(),
                    DateTime dateTime => dateTime.ToString("o", CultureInfo.InvariantCulture),
                    DateTimeOffset dateTimeOffset => dateTimeOffset.ToString("o", CultureInfo.InvariantCulture),
                    Enum @enum => $"'{@enum}'",
                    sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal =>
                        ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture),
                    _ => throw new NotSupportedException($"The value '{value}' of type {value.GetType()} is not supported in an OData query.")
                };
            }
        }
    }
}

/*
 * Exception holding a map from property name to error messages. It is built empty, from a given
 * dictionary kept as is, or from FluentValidation failures grouped per property.
 */
using FluentValidation.Results;

namespace DalleRio.Application.Common.Exceptions;

public class ValidationException : Exception
{
    public ValidationException()
        : base("One or more validation failures have occurred.")
    {
        Failures = new Dictionary<string, string[]>();
    }

    public ValidationException(Dictionary<string, string[]> failures)
    {
        Failures = failures;
    }

    public ValidationException(IEnumerable<ValidationFailure> failures)
        : this()
    {
        // Group keys are distinct, so Add never meets a duplicate key; for example, two identical
        // Name messages and one Email message give {Name: [msg], Email: [msg]}.
        foreach (var failureGroup in failures.GroupBy(e => e.PropertyName, e => e.ErrorMessage))
        {
            var propertyName = failureGroup.Key;
            var propertyFailures = failureGroup.Distinct().ToArray();

            Failures.Add(propertyName, propertyFailures);
        }
    }

    public IDictionary<string, string[]> Failures { get; }

    public static ValidationException For(params ValidationFailure[] validationFailures)
    {
        return new ValidationException(validationFailures.ToList());
    }
}

/*
 * Turns FluentValidation failures into a dictionary keyed by property name.
 */
using FluentValidation.Results;

namespace MeldaLix.Application.Common.Exceptions;

/// <summary>
/// Thrown by ValidationBehaviour; Errors groups the messages by property name.
/// </summary>
public class ValidationException : Exception
{
    public ValidationException()
        : base("One or more validation failures have occurred.")
    {
        // Errors starts as an empty map rather than null when no failures are given.
        Errors = new Dictionary<string, string[]>();
    }

    /// <summary>
    /// Chaining to the parameterless constructor supplies the fixed message before Errors is
    /// replaced; two failures on Email give Errors["Email"] with two messages.
    /// </summary>
    public ValidationException(IEnumerable<ValidationFailure> failures)
        : this()
    {
        Errors = failures
            .GroupBy(e => e.PropertyName, e => e.ErrorMessage)
            .ToDictionary(failureGroup => failureGroup.Key, failureGroup => failureGroup.ToArray());
    }

    public IDictionary<string, string[]> Errors { get; }
}

/*
 * Thrown when a signed-in user fails a required role or policy.
 */
namespace MeldaLix.Application.Common.Exceptions;

public class ForbiddenAccessException : Exception
{
    public ForbiddenAccessException() : base() { }
}

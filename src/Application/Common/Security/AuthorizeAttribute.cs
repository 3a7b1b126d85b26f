namespace MeldaLix.Application.Common.Security;

/// <summary>
/// Marks a MediatR request or query with authorisation requirements.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public class AuthorizeAttribute : Attribute
{
    /// <summary>Roles the current user must belong to.</summary>
    public string Roles { get; set; } = string.Empty;

    /// <summary>A named authorization policy the current user must satisfy.</summary>
    public string Policy { get; set; } = string.Empty;
}

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Generates set-password links for invite tokens.
/// </summary>
public interface IInviteLinkGenerator {
    /// <summary>
    /// Token validity in hours.
    /// </summary>
    int TokenValidityHours { get; }

    /// <summary>
    /// Gets the full URL for the set-password / invite acceptance page for the given token.
    /// </summary>
    string GetSetPasswordLink(string token);
}

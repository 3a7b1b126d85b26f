namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Defines the contract for transactional email processing.
/// </summary>
public interface IEmailService {
    /// <summary>
    /// Sends an email to the given recipient with the given subject and HTML body.
    /// </summary>
    Task<EmailResult> SendAsync(string to, string subject, string htmlBody, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends an email using the provided message data.
    /// </summary>
    Task<EmailResult> SendAsync(EmailMessage message, CancellationToken cancellationToken = default);
}

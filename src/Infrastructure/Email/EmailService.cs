/*
 * Turns an EmailMessage into a MailMessage and hands it to SmtpClient. The mail is either written
 * as a file into a pickup directory under the content root or sent through the configured SMTP
 * host. Settings are read once, when the service is constructed. Failures in addressing, sending
 * or writing the file are logged and returned as an unsuccessful EmailResult carrying the
 * exception's message. Any other exception still propagates to the caller.
 */
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MeldaLix.Infrastructure.Email;

/// <summary>
/// Sends mail with System.Net.Mail; failures come back in the EmailResult.
/// </summary>
public class EmailService : IEmailService
{
    private readonly EmailSettings _settings;
    private readonly IHostEnvironment _environment;
    private readonly ILogger<EmailService> _logger;

    public EmailService(IOptions<EmailSettings> settings, IHostEnvironment environment, ILogger<EmailService> logger)
    {
        _settings = settings.Value;
        _environment = environment;
        _logger = logger;
    }

    public Task<EmailResult> SendAsync(string to, string subject, string htmlBody, CancellationToken cancellationToken = default)
    {
        // Wraps the three values in an EmailMessage and takes the same path as the full overload.
        return SendAsync(new EmailMessage(to, subject, htmlBody), cancellationToken);
    }

    public async Task<EmailResult> SendAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        try
        {
            using var mail = new MailMessage
            {
                From = new MailAddress(_settings.FromAddress, _settings.FromName),
                Subject = message.Subject,
                Body = message.HtmlBody,
                IsBodyHtml = true,
                // Eight-bit keeps the written .eml readable, links and codes as they are.
                BodyTransferEncoding = TransferEncoding.EightBit
            };
            // To.Add parses a comma-separated list of addresses; a malformed address raises
            // FormatException, which becomes a failed result below.
            mail.To.Add(message.To);
            if (!string.IsNullOrWhiteSpace(message.ReplyTo))
                mail.ReplyToList.Add(message.ReplyTo);
            // Each attachment's bytes are wrapped in a MemoryStream, which is disposed along with
            // the attachment when the MailMessage is disposed.
            foreach (var attachment in message.Attachments ?? [])
                mail.Attachments.Add(new Attachment(new MemoryStream(attachment.Content), attachment.FileName, attachment.MimeType));

            using var client = new SmtpClient();
            // A set PickupDirectory takes precedence over Host, and no server is contacted. A
            // relative directory is resolved against the content root, while a rooted one is kept
            // as it is by Path.Combine. The directory is created if it is missing.
            if (!string.IsNullOrWhiteSpace(_settings.PickupDirectory))
            {
                var directory = Path.Combine(_environment.ContentRootPath, _settings.PickupDirectory);
                Directory.CreateDirectory(directory);
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = directory;
            }
            else
            {
                client.Host = _settings.Host;
                client.Port = _settings.Port;
                client.EnableSsl = _settings.EnableSsl;
                // Credentials are attached only when a user name is set; otherwise the client
                // connects without authenticating.
                if (!string.IsNullOrEmpty(_settings.UserName))
                    client.Credentials = new NetworkCredential(_settings.UserName, _settings.Password);
            }

            // A cancelled token makes the send throw OperationCanceledException, which the filter
            // below does not catch, so cancellation reaches the caller.
            await client.SendMailAsync(mail, cancellationToken);
            return new EmailResult(true);
        }
        catch (Exception ex) when (ex is SmtpException or InvalidOperationException or FormatException or IOException)
        {
            // Only these four exception types become a failed result. SmtpClient raises
            // InvalidOperationException when Host is empty, so that case is returned as a failure
            // and is not thrown.
            _logger.LogError(ex, "E-mail to {To} failed.", message.To);
            return new EmailResult(false, ex.Message);
        }
    }
}

/*
 * Logs each user-added notification and, when it carries an invite token, builds a set-password
 * invitation email from an HTML template and sends it on a background task. The token is turned
 * into a link, template placeholders are filled with encoded user values, and the send runs in a
 * new service scope created inside the task. Handle returns once the task is queued, so the send's
 * success or failure shows up only in later log entries.
 */
using MeldaLix.Application.Common.Interfaces;
using System.Net;
using MeldaLix.Domain.Events;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.Users.Events;

public class UserAddedEventHandler : INotificationHandler<UserAddedEvent>
{
    private readonly ILogger<UserAddedEventHandler> _logger;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IInviteLinkGenerator _inviteLinkGenerator;
    /// <summary>
    /// Held so the email service can be resolved inside the background task, in a scope of its own
    /// rather than the caller's.
    /// </summary>
    private readonly IServiceScopeFactory _scopeFactory;

    public UserAddedEventHandler(
        ILogger<UserAddedEventHandler> logger,
        IEmailTemplateLoader templateLoader,
        IInviteLinkGenerator inviteLinkGenerator,
        IServiceScopeFactory scopeFactory)
    {
        _logger = logger;
        _templateLoader = templateLoader;
        _inviteLinkGenerator = inviteLinkGenerator;
        _scopeFactory = scopeFactory;
    }

    public async Task Handle(UserAddedEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogInformation(
            "User added: {UserId}, {UserName}, {Email}",
            notification.UserId,
            notification.UserName,
            notification.Email);

        // A null or empty token ends the handler right after the first log entry, so no link,
        // template or email is produced.
        if (string.IsNullOrEmpty(notification.InviteToken))
        {
            _logger.LogInformation(
                "Invite email skipped for {Email}: no invite token (user may have been created with a password).",
                notification.Email);
            return;
        }

        var setPasswordLink = _inviteLinkGenerator.GetSetPasswordLink(notification.InviteToken);
        // A null or empty template also stops the send; the error log includes the base directory
        // to help locate the expected file.
        var template = await _templateLoader.LoadAsync("User", "SetPassword", cancellationToken);

        if (string.IsNullOrEmpty(template))
        {
            _logger.LogError(
                "SetPassword email template not found; invite email not sent for {Email}. Expected path: EmailTemplates/User/SetPassword.html under base directory: {BaseDirectory}",
                notification.Email,
                AppContext.BaseDirectory);
            return;
        }

        // User-supplied text is HTML-encoded before insertion, while the generated link is
        // inserted as is. A missing sender, role or department shows as a dash, and any
        // placeholder absent from the template simply leaves the text unchanged.
        var htmlBody = template
            .Replace("{{UserName}}", WebUtility.HtmlEncode(notification.UserName))
            .Replace("{{SetPasswordLink}}", setPasswordLink)
            .Replace("{{SenderName}}", WebUtility.HtmlEncode(notification.SenderName ?? "—"))
            .Replace("{{AssignedRole}}", WebUtility.HtmlEncode(notification.AssignedRole ?? "—"))
            .Replace("{{AssignedDepartment}}", WebUtility.HtmlEncode(notification.AssignedDepartment ?? "—"));

        // These locals, along with the finished body, are what the background lambda captures.
        var toEmail = notification.Email;
        const string subject = "Invitation to join TalraFen";

        _logger.LogInformation("Queueing invite email to {Email}.", toEmail);

        // Fire-and-forget so the SMTP call does not block account creation.
        _ = Task.Run(async () =>
        {
            _logger.LogInformation("Invite email: sending to {Email} (background task started).", toEmail);
            try
            {
                // The scope and the email service it yields are disposed when this lambda
                // completes, independently of the scope that called Handle.
                using var scope = _scopeFactory.CreateScope();
                var emailService = scope.ServiceProvider.GetRequiredService<IEmailService>();
                // CancellationToken.None is passed so cancelling the original request does not
                // abort a send that continues after Handle has returned.
                var result = await emailService.SendAsync(toEmail, subject, htmlBody, CancellationToken.None);
                if (!result.Success)
                {
                    _logger.LogError(
                        "Invite email outcome: FAILED for {Email}. {Message} Check SMTP configuration (EmailSettings) and logs.",
                        toEmail,
                        result.Message ?? "Unknown error");
                }
                else
                {
                    _logger.LogInformation(
                        "Invite email outcome: SUCCESS for {Email}. If the user did not receive it, the issue is likely on the mail server or delivery side.",
                        toEmail);
                }
            }
            catch (Exception ex)
            {
                // Nothing awaits this task, so exceptions must be caught and logged here or they
                // would go unobserved.
                _logger.LogError(ex, "Invite email outcome: EXCEPTION for {Email}.", toEmail);
            }
        });
    }
}

/*
 * Handles a contact-support request in four steps: it loads the signed-in user if there is one,
 * picks a recipient, builds a subject and body with SupportEmailBuilder, and sends one
 * EmailMessage through IEmailService. The send outcome becomes an Ardalis Result. On failure the
 * service's message is logged and the caller gets a fixed error; otherwise it returns
 * Result.Success.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Support.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MediatR;
using Microsoft.Extensions.Options;

namespace MeldaLix.Application.Support.Commands.SubmitContactSupport;

public class SubmitContactSupportCommandHandler : IRequestHandler<SubmitContactSupportCommand, Result>
{
    /// <summary>
    /// Used only when SupportSettings.RecipientEmail is null, empty or whitespace.
    /// </summary>
    private const string DefaultRecipient = "app-support@helpdesk.example";
    private const int EmailSubjectMaxLength = 120;

    private readonly IApplicationDbContext _context;
    private readonly IEmailService _emailService;
    private readonly SupportSettings _supportSettings;
    private readonly ILogger<SubmitContactSupportCommandHandler> _logger;

    public SubmitContactSupportCommandHandler(
        IApplicationDbContext context,
        IEmailService emailService,
        IOptions<SupportSettings> supportSettings,
        ILogger<SubmitContactSupportCommandHandler> logger)
    {
        _context = context;
        _emailService = emailService;
        // The options value is read once here and kept for the handler's lifetime.
        _supportSettings = supportSettings.Value;
        _logger = logger;
    }

    public async Task<Result> Handle(SubmitContactSupportCommand request, CancellationToken cancellationToken)
    {
        // A null CurrentUserId skips the query. An id with no matching row also gives null, so the
        // body builder has to accept a missing user.
        var user = request.CurrentUserId is { } userId
            ? await _context.Users.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken)
            : null;

        var recipient = string.IsNullOrWhiteSpace(_supportSettings.RecipientEmail)
            ? DefaultRecipient
            : _supportSettings.RecipientEmail;

        // Only the subject line is passed the 120 limit; the body below still receives the full
        // request.Subject.
        var subject = SupportEmailBuilder.Truncate(request.Subject, EmailSubjectMaxLength);
        var body = SupportEmailBuilder.BuildContactBody(
            request.Subject,
            request.Category,
            request.Priority,
            request.ContactEmail,
            request.Description,
            request.UserAgent,
            user);

        var attachments = SupportEmailBuilder.MapAttachments(request.Attachments);
        var message = new EmailMessage(recipient, subject, body, request.ContactEmail, attachments);

        var result = await _emailService.SendAsync(message, cancellationToken);
        // The service's own message goes only to the log, never to the caller, who sees the fixed
        // text below.
        if (!result.Success)
        {
            _logger.LogError(
                "Contact-support email failed for {Email}: {Message}",
                request.ContactEmail,
                result.Message);

            return Result.Error("We couldn't deliver your message. Please try again in a moment.");
        }

        return Result.Success();
    }
}

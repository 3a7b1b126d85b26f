/*
 * Handles a feature request the same way as contact support: it loads the current user if there is
 * one, chooses the configured or fallback recipient, builds the subject and body with
 * SupportEmailBuilder, and sends one EmailMessage through IEmailService. Here the Title serves as
 * the subject. The body carries frequency, problem statement and use case in place of a category.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Support.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MediatR;
using Microsoft.Extensions.Options;

namespace MeldaLix.Application.Support.Commands.SubmitFeatureRequest;

public class SubmitFeatureRequestCommandHandler : IRequestHandler<SubmitFeatureRequestCommand, Result>
{
    /// <summary>
    /// Fallback recipient, used when SupportSettings.RecipientEmail is blank or whitespace.
    /// </summary>
    private const string DefaultRecipient = "app-support@helpdesk.example";
    /// <summary>
    /// Same value as the validator's MaximumLength(120) on Title.
    /// </summary>
    private const int EmailSubjectMaxLength = 120;

    private readonly IApplicationDbContext _context;
    private readonly IEmailService _emailService;
    private readonly SupportSettings _supportSettings;
    private readonly ILogger<SubmitFeatureRequestCommandHandler> _logger;

    public SubmitFeatureRequestCommandHandler(
        IApplicationDbContext context,
        IEmailService emailService,
        IOptions<SupportSettings> supportSettings,
        ILogger<SubmitFeatureRequestCommandHandler> logger)
    {
        _context = context;
        _emailService = emailService;
        _supportSettings = supportSettings.Value;
        _logger = logger;
    }

    public async Task<Result> Handle(SubmitFeatureRequestCommand request, CancellationToken cancellationToken)
    {
        // Anonymous requests and ids with no matching user both leave user null, and that null is
        // passed on to BuildFeatureBody.
        var user = request.CurrentUserId is { } userId
            ? await _context.Users.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken)
            : null;

        var recipient = string.IsNullOrWhiteSpace(_supportSettings.RecipientEmail)
            ? DefaultRecipient
            : _supportSettings.RecipientEmail;

        var subject = SupportEmailBuilder.Truncate(request.Title, EmailSubjectMaxLength);
        // The arguments are positional, so their order must match the BuildFeatureBody signature.
        // The full, untruncated Title is included in the body.
        var body = SupportEmailBuilder.BuildFeatureBody(
            request.Title,
            request.Priority,
            request.Frequency,
            request.ContactEmail,
            request.Description,
            request.ProblemStatement,
            request.UseCase,
            request.UserAgent,
            user);

        var attachments = SupportEmailBuilder.MapAttachments(request.Attachments);
        var message = new EmailMessage(recipient, subject, body, request.ContactEmail, attachments);

        var result = await _emailService.SendAsync(message, cancellationToken);
        // On failure the contact email and the service message are logged, and a fixed user-facing
        // error is returned in their place.
        if (!result.Success)
        {
            _logger.LogError(
                "Feature-request email failed for {Email}: {Message}",
                request.ContactEmail,
                result.Message);

            return Result.Error("We couldn't deliver your request. Please try again in a moment.");
        }

        return Result.Success();
    }
}

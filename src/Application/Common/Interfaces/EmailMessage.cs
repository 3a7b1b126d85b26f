/*
 * Records describe an outgoing HTML email with optional reply-to and attachments, plus the send
 * outcome with an optional message.
 */
namespace MeldaLix.Application.Common.Interfaces;

public record EmailResult(bool Success, string? Message = null);

public record EmailMessage(
    string To,
    string Subject,
    string HtmlBody,
    string? ReplyTo = null,
    IReadOnlyList<EmailAttachment>? Attachments = null);

public record EmailAttachment(string FileName, byte[] Content, string MimeType);

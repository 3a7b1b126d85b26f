/*
 * A contact-support submission holding the subject, category, priority, contact email,
 * description, user agent string and attachments, plus the current user's id, which is null when
 * none is given.
 */
using MeldaLix.Application.Support.Common;
using MediatR;
using Ardalis.Result;

namespace MeldaLix.Application.Support.Commands.SubmitContactSupport;

public record SubmitContactSupportCommand(
    string Subject,
    string Category,
    string Priority,
    string ContactEmail,
    string Description,
    string UserAgent,
    IReadOnlyList<SupportAttachmentDto> Attachments,
    Guid? CurrentUserId) : IRequest<Result>;

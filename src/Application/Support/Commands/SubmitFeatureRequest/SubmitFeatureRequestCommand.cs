/*
 * Packs a feature request's text fields and attachments into a MediatR request whose handler
 * answers with an Ardalis Result carrying no value.
 */
using MeldaLix.Application.Support.Common;
using MediatR;
using Ardalis.Result;

namespace MeldaLix.Application.Support.Commands.SubmitFeatureRequest;

/// <summary>
/// CurrentUserId is nullable, so a request can be sent without a user id.
/// </summary>
public record SubmitFeatureRequestCommand(
    string Title,
    string Priority,
    string Frequency,
    string ContactEmail,
    string Description,
    string ProblemStatement,
    string UseCase,
    string UserAgent,
    IReadOnlyList<SupportAttachmentDto> Attachments,
    Guid? CurrentUserId) : IRequest<Result>;

using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadProviderParticipationNotFoundFile;

public class UploadProviderParticipationNotFoundFileCommand : IRequest<Result<ProviderParticipationUploadPreviewDto>>
{
    public int SessionId { get; set; }
    /// <summary>
    /// Defaults to an empty stream, so a command sent without a file reaches the parsers with zero
    /// bytes instead of null.
    /// </summary>
    public Stream FileStream { get; set; } = Stream.Null;
    public string FileName { get; set; } = string.Empty;
}

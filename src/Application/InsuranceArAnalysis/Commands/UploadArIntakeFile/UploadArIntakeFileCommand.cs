using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadArIntakeFile;

/// <summary>
/// A new intake workbook for an existing session, replacing the one it holds.
/// </summary>
public record UploadArIntakeFileCommand(Guid SessionId, Stream FileStream, string FileName) : IRequest<Result<ArIntakeValidationResult>>;

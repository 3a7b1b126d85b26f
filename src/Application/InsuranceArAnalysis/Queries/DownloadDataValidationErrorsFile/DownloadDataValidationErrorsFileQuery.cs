/*
 * Asks for one session's data validation errors file, returned as an ArAnalysisFileResponse inside
 * a Result.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadDataValidationErrorsFile;

public record DownloadDataValidationErrorsFileQuery(Guid SessionId) : IRequest<Result<ArAnalysisFileResponse>>;

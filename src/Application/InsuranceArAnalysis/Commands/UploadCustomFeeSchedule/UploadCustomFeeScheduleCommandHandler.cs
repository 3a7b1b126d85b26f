/*
 * Replaces one scope of an AR analysis session's custom fee schedule with the rows parsed from an
 * uploaded workbook. The buffered file is parsed first. On success the same bytes are archived
 * under ARAnalysis/{sessionId}, the session's existing lines for that scope are removed, the
 * parsed rows are added, and the session records the file's key and name. One SaveChangesAsync
 * commits all of these changes, and the pipeline resumes only when value calculation is waiting
 * for this schedule.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Ardalis.Result;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadCustomFeeSchedule;

public class UploadCustomFeeScheduleCommandHandler
    : IRequestHandler<UploadCustomFeeScheduleCommand, Result<UploadCustomFeeScheduleResult>>
{
    private readonly IApplicationDbContext _context;
    private readonly ICustomFeeScheduleParser _parser;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;
    private readonly ILogger<UploadCustomFeeScheduleCommandHandler> _logger;

    public UploadCustomFeeScheduleCommandHandler(
        IApplicationDbContext context,
        ICustomFeeScheduleParser parser,
        IFileStorageService fileStorage,
        IArAnalysisPipelineResumer pipelineResumer,
        IArSessionEventLogger eventLogger,
        ILogger<UploadCustomFeeScheduleCommandHandler> logger)
    {
        _context = context;
        _parser = parser;
        _fileStorage = fileStorage;
        _pipelineResumer = pipelineResumer;
        _eventLogger = eventLogger;
        _logger = logger;
    }

    public async Task<Result<UploadCustomFeeScheduleResult>> Handle(
        UploadCustomFeeScheduleCommand request,
        CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        if (session == null)
            return Result.NotFound();

        // Buffer the incoming file so it can be parsed and then uploaded from the same copy.
        using var copy = new MemoryStream();
        await request.FileStream.CopyToAsync(copy, cancellationToken);
        copy.Position = 0;

        var parsed = await _parser.ParseAsync(copy, cancellationToken);
        // A parse failure returns Invalid with each parser message wrapped as a ValidationError,
        // before anything is archived or changed.
        if (!parsed.Success)
        {
            return Result.Invalid(parsed.Errors.Select(e => new Ardalis.Result.ValidationError(e)).ToArray());
        }

        copy.Position = 0;
        var folder = $"ARAnalysis/{request.SessionId}";
        var uploadResult = await _fileStorage.UploadAsync(
            copy,
            request.FileName,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            folder,
            cancellationToken);

        // Archiving happens before the old lines are touched, so a failed upload leaves the stored
        // schedule as it was.
        if (!uploadResult.Success || string.IsNullOrEmpty(uploadResult.Key))
            return Result.Error("Failed to archive custom fee schedule file.");

        // Only lines that match both this session and this scope are replaced; lines of other
        // scopes stay. If the parser succeeds with no lines, this scope ends up empty and the
        // result count is 0.
        var existing = await _context.ArSessionCustomFeeScheduleLines
            .Where(l => l.ArAnalysisSessionId == request.SessionId && l.Scope == request.Scope)
            .ToListAsync(cancellationToken);
        if (existing.Count > 0)
            _context.ArSessionCustomFeeScheduleLines.RemoveRange(existing);

        foreach (var line in parsed.Lines)
        {
            // Each stored row gets a fresh Guid and copies the session's OrganizationId alongside
            // the parsed CPT, modifier, relative value and fee.
            _context.ArSessionCustomFeeScheduleLines.Add(new ArSessionCustomFeeScheduleLine
            {
                Id = Guid.NewGuid(),
                ArAnalysisSessionId = request.SessionId,
                OrganizationId = session.OrganizationId,
                Scope = request.Scope,
                Cpt = line.Cpt,
                Modifier = line.Modifier,
                RelativeValue = line.RelativeValue,
                Fee = line.Fee
            });
        }

        session.CustomFeeScheduleStoragePath = uploadResult.Key;
        session.CustomFeeScheduleName = request.FileName;

        await _eventLogger.LogAsync(
            request.SessionId,
            ArSessionEventType.CustomFeeScheduleUploaded,
            fileName: request.FileName,
            fileStoragePath: uploadResult.Key,
            fileKind: ArSessionFileKind.CustomFeeSchedule,
            cancellationToken: cancellationToken);

        await _context.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "AR session {SessionId}: stored {Count} custom-FS lines (scope {Scope}); archived as {Key}",
            request.SessionId, parsed.Lines.Count, request.Scope, uploadResult.Key);

        // If value calculation was waiting for the custom fee schedule, resume the pipeline now.
        if (session.ValueCalculationStatus == ArValidationStepStatus.AwaitingCustomFs)
            _pipelineResumer.RunInBackground(request.SessionId);

        // The result reports how many lines were stored and gives the scope's enum name as text.
        return Result.Success(new UploadCustomFeeScheduleResult(parsed.Lines.Count, request.Scope.ToString()));
    }
}

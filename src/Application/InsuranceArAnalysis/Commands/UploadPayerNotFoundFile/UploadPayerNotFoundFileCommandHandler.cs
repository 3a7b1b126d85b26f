/*
 * Handles an uploaded spreadsheet of payer-not-found exclusions for an AR analysis session. It
 * parses claim IDs and payer names from the file, turns the payer names into claim IDs using the
 * session's intake file, and merges the result into the session's stored exclusion list. The same
 * buffered file is then uploaded to storage, and its key and an upload event are recorded. Finally
 * the session is marked as processing and the pipeline is resumed in the background.
 */
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPayerNotFoundFile;

public class UploadPayerNotFoundFileCommandHandler : IRequestHandler<UploadPayerNotFoundFileCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    public UploadPayerNotFoundFileCommandHandler(
        IApplicationDbContext context,
        IFileStorageService fileStorage,
        IArAnalysisFileService fileService,
        IArAnalysisPipelineResumer pipelineResumer,
        IArSessionEventLogger eventLogger)
    {
        _context = context;
        _fileStorage = fileStorage;
        _fileService = fileService;
        _pipelineResumer = pipelineResumer;
        _eventLogger = eventLogger;
    }

    public async Task<Result> Handle(UploadPayerNotFoundFileCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions.FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        if (session is null)
            return Result.NotFound();

        // The incoming stream is buffered so it can be read twice, once by the parser and once by
        // the upload, with Position rewound to 0 before each read.
        using var copy = new MemoryStream();
        await request.FileStream.CopyToAsync(copy, cancellationToken);
        copy.Position = 0;
        // A non-null error rejects the file before anything on the session changes.
        var (claimIdsToExclude, payerNamesToExclude, error) = _fileService.TryParsePayerNotFoundExclusionsAndPayerNames(copy);
        if (error != null)
            return Result.Invalid(new List<ValidationError> { new ValidationError(error) });

        copy.Position = 0;
        var toExclude = new List<string>(claimIdsToExclude);
        // Payer names add claim IDs only when the session has an intake file path; without one,
        // only the file's explicit claim IDs are excluded.
        if (payerNamesToExclude.Count > 0 && !string.IsNullOrEmpty(session.IntakeFileStoragePath))
        {
            var pairs = await _fileService.ReadIntakeClaimIdAndPayerNamesAsync(session.IntakeFileStoragePath, cancellationToken);
            // Payer matching ignores case, so a listed payer name matches intake rows written in
            // any letter case.
            var payerSet = new HashSet<string>(payerNamesToExclude, StringComparer.OrdinalIgnoreCase);
            foreach (var (claimId, payerName) in pairs)
            {
                if (!string.IsNullOrWhiteSpace(payerName) && payerSet.Contains(payerName!))
                    toExclude.Add(claimId!);
            }
        }

        // Exclusions are merged into the tracked entity here but are persisted only by the first
        // SaveChangesAsync below. A failed upload returns before that save, so they are not
        // stored.
        MergeExcludedClaimIds(session, toExclude);

        var uploadPath = $"ARAnalysis/{request.SessionId}";
        var uploadResult = await _fileStorage.UploadAsync(copy, request.FileName, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", uploadPath, cancellationToken);
        if (!uploadResult.Success || string.IsNullOrEmpty(uploadResult.Key))
            return Result.Error("Failed to upload file.");
        session.PayerNotFoundFileStoragePath = uploadResult.Key;
        await _eventLogger.LogAsync(request.SessionId, Domain.Enums.ArSessionEventType.FileUpload, "PayerValidation", request.FileName, uploadResult.Key,
            Domain.Enums.ArSessionFileKind.PayerNotFoundExclude, cancellationToken: cancellationToken);
        // Both saves finish before the background resume starts, so the resumer reads the new
        // exclusions, the file path and the Processing status.
        await _context.SaveChangesAsync(cancellationToken);

        session.SessionStatus = Domain.Enums.ArAnalysisSessionStatus.Processing;
        session.CurrentStage = "Resuming";
        await _context.SaveChangesAsync(cancellationToken);
        _pipelineResumer.RunInBackground(request.SessionId);
        return Result.Success();
    }

    /// <summary>
    /// Unions the new IDs with the stored JSON list: blank IDs are dropped, IDs are trimmed, and
    /// duplicates collapse ignoring case. For example, stored ["A1"] plus [" a1 ", "B2"] gives a
    /// two-item list holding A1 and B2.
    /// </summary>
    private static void MergeExcludedClaimIds(Domain.Entities.ARAnalysisSession session, IReadOnlyList<string> newIds)
    {
        var existing = GetExcludedList(session.ExcludedClaimIdsJson);
        var set = new HashSet<string>(existing, StringComparer.OrdinalIgnoreCase);
        foreach (var id in newIds)
            if (!string.IsNullOrWhiteSpace(id)) set.Add(id.Trim());
        session.ExcludedClaimIdsJson = System.Text.Json.JsonSerializer.Serialize(set.ToList());
    }

    /// <summary>
    /// Missing, blank or unparseable JSON, or a JSON null, yields an empty list, so the merge then
    /// starts from no prior exclusions.
    /// </summary>
    private static List<string> GetExcludedList(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new List<string>();
        try { return System.Text.Json.JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>(); }
        catch { return new List<string>(); }
    }
}

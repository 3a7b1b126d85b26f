using ClosedXML.Excel;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Reads a session's stored files back and writes its data validation errors workbook. Sessions are
/// read through the context, so a session of another organization reads as missing. The issue
/// files of the later pipeline stages are not written yet.
/// </summary>
public class ArAnalysisFileService : IArAnalysisFileService
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;

    public ArAnalysisFileService(IApplicationDbContext context, IFileStorageService fileStorage)
    {
        _context = context;
        _fileStorage = fileStorage;
    }

    public async Task<ArAnalysisFileResponse?> GetIntakeFileAsync(Guid sessionId, CancellationToken cancellationToken = default)
    {
        var session = await _context.ARAnalysisSessions.AsNoTracking()
            .Where(s => s.Id == sessionId)
            .Select(s => new { s.IntakeFileName, s.IntakeFileStoragePath })
            .FirstOrDefaultAsync(cancellationToken);
        if (session?.IntakeFileStoragePath == null)
            return null;
        return await ReadStoredAsync(session.IntakeFileStoragePath, session.IntakeFileName ?? Path.GetFileName(session.IntakeFileStoragePath), cancellationToken);
    }

    public Task<ArAnalysisFileResponse> GetDataValidationErrorsFileAsync(Guid sessionId, IReadOnlyList<ArValidationError> errors, CancellationToken cancellationToken = default)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Data Validation Errors");
        string[] headers = ["Row", "Column", "Value", "Error"];
        for (var c = 0; c < headers.Length; c++)
        {
            sheet.Cell(1, c + 1).Value = headers[c];
            sheet.Cell(1, c + 1).Style.Font.Bold = true;
        }

        for (var i = 0; i < errors.Count; i++)
        {
            var error = errors[i];
            var row = i + 2;
            if (error.RowIndex.HasValue)
                sheet.Cell(row, 1).Value = error.RowIndex.Value;
            sheet.Cell(row, 2).Value = error.ColumnName ?? string.Empty;
            sheet.Cell(row, 3).Value = error.InvalidValue ?? string.Empty;
            sheet.Cell(row, 4).Value = error.Message;
        }
        sheet.Columns().AdjustToContents();

        var content = new MemoryStream();
        workbook.SaveAs(content);
        return Task.FromResult(new ArAnalysisFileResponse(content, "DataValidationErrors.xlsx", ArIntakeValidationService.XlsxContentType));
    }

    public async Task<ArAnalysisFileResponse?> GetDataValidationErrorsFileForDownloadAsync(Guid sessionId, CancellationToken cancellationToken = default)
    {
        var path = await _context.ARAnalysisSessions.AsNoTracking()
            .Where(s => s.Id == sessionId)
            .Select(s => s.DataValidationErrorsFileStoragePath)
            .FirstOrDefaultAsync(cancellationToken);
        return path == null ? null : await ReadStoredAsync(path, "DataValidationErrors.xlsx", cancellationToken);
    }

    /// <summary>The stored file copied into memory, so no file handle outlives the request; null when it is gone.</summary>
    private async Task<ArAnalysisFileResponse?> ReadStoredAsync(string key, string fileName, CancellationToken cancellationToken)
    {
        await using var stored = await _fileStorage.OpenReadAsync(key, cancellationToken);
        if (stored == null)
            return null;
        var content = new MemoryStream();
        await stored.CopyToAsync(content, cancellationToken);
        content.Position = 0;
        return new ArAnalysisFileResponse(content, fileName, ArIntakeValidationService.XlsxContentType);
    }

    public Task<ArAnalysisFileResponse> GetClaimIntegrityConflictsFileAsync(Guid sessionId, CancellationToken cancellationToken = default) => throw NotYet();
    public Task<ArAnalysisFileResponse> GetPayerNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default) => throw NotYet();
    public Task<ArAnalysisFileResponse> GetPlanNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default) => throw NotYet();
    public Task<ArAnalysisFileResponse> GetProviderParticipationNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default) => throw NotYet();
    public Task<ArAnalysisFileResponse> GetFacilityParticipationNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default) => throw NotYet();
    public ArAnalysisFileResponse GenerateClaimIntegrityConflictsFile(IReadOnlyList<ClaimIntegrityConflictRowDto> rows) => throw NotYet();
    public ArAnalysisFileResponse GeneratePayerNotFoundFile(IReadOnlyList<PayerNotFoundRowDto> rows) => throw NotYet();
    public ArAnalysisFileResponse GeneratePlanNotFoundFile(IReadOnlyList<PlanNotFoundRowDto> rows) => throw NotYet();
    public ArAnalysisFileResponse GenerateRenderingProviderParticipationPendingFile(IReadOnlyList<RenderingProviderParticipationPendingRowDto> rows) => throw NotYet();
    public ArAnalysisFileResponse GenerateFacilityParticipationPendingFile(IReadOnlyList<FacilityParticipationPendingRowDto> rows) => throw NotYet();
    public IReadOnlyList<string> ParseClaimIntegrityConflictsExclusions(Stream fileStream) => throw NotYet();
    public IReadOnlyList<ClaimIntegrityConflictRowDto> ParseClaimIntegrityResolveRows(Stream fileStream) => throw NotYet();
    public IReadOnlyList<string> ParsePayerNotFoundExclusions(Stream fileStream) => throw NotYet();
    public (IReadOnlyList<string> Exclusions, string? Error) TryParsePayerNotFoundExclusions(Stream fileStream) => throw NotYet();
    public (IReadOnlyList<string> Exclusions, IReadOnlyList<string> PayerNamesToExclude, string? Error) TryParsePayerNotFoundExclusionsAndPayerNames(Stream fileStream) => throw NotYet();
    public Task<IReadOnlyList<(string IntakeClaimId, string IntakePayerName)>> ReadIntakeClaimIdAndPayerNamesAsync(string intakeFileStoragePath, CancellationToken cancellationToken = default) => throw NotYet();
    public IReadOnlyList<(string IntakePayerName, string IntakePayerId)> ParsePayerNotFoundResolveRows(Stream fileStream) => throw NotYet();
    public IReadOnlyList<string> ParsePlanNotFoundExclusions(Stream fileStream) => throw NotYet();
    public (IReadOnlyList<string> Exclusions, string? Error) TryParsePlanNotFoundExclusions(Stream fileStream) => throw NotYet();
    public IReadOnlyList<(string IntakePayerName, string IntakePlanDescription, string IntakePlanTypeCode, string IntakePlanId)> ParsePlanNotFoundResolveRows(Stream fileStream) => throw NotYet();
    public IReadOnlyList<(string IntakePayerKey, string IntakePlanName, string IntakePlanId, string IntakeClaimId)> ParseRenderingProviderParticipationResolveRows(Stream fileStream) => throw NotYet();
    public IReadOnlyList<string> ParseRenderingProviderParticipationExclusions(Stream fileStream) => throw NotYet();
    public IReadOnlyList<(string IntakePayerKey, string IntakePlanName, string IntakeProviderKey)> ParseAllProviderParticipationCombos(Stream fileStream) => throw NotYet();
    public IReadOnlyList<string> ParseFacilityParticipationExclusions(Stream fileStream) => throw NotYet();
    public IReadOnlyList<(string IntakePayerKey, string IntakePlanName, string IntakePlanId, string IntakeClaimId)> ParseFacilityParticipationResolveRows(Stream fileStream) => throw NotYet();
    public IReadOnlyList<(string IntakePayerKey, string IntakePlanName, string IntakeFacilityKey)> ParseAllFacilityParticipationCombos(Stream fileStream) => throw NotYet();
    public IReadOnlyList<string> ParseAllClaimIdsFromExcel(Stream fileStream, string idColumnName) => throw NotYet();
    public IReadOnlyList<string> ParsePayerNamesFromPayerNotFoundFile(Stream fileStream) => throw NotYet();
    public IReadOnlyList<(string IntakePayerKey, string IntakePlanDescription, string IntakePlanTypeCode)> ParsePlanNotFoundFileToGetPayerPlanKeys(Stream fileStream) => throw NotYet();
    public Task<IReadOnlyList<(string IntakeClaimId, string IntakePayerName, string IntakePlanDescription, string IntakePlanTypeCode)>> ReadIntakeClaimIdPayerPlanAsync(string intakeFileStoragePath, CancellationToken cancellationToken = default) => throw NotYet();
    public IReadOnlyList<(string IntakePayerKey, string IntakePlanName, string IntakeProviderKey)> ParseProviderParticipationFileToGetProviderPayerPlanKeys(Stream fileStream) => throw NotYet();
    public Task<IReadOnlyList<(string IntakeClaimId, string IntakePayerName, string IntakePlanName, string IntakeProviderName)>> ReadIntakeClaimIdProviderPayerPlanAsync(string intakeFileStoragePath, CancellationToken cancellationToken = default) => throw NotYet();

    /// <summary>The pipeline stages' files come with those stages.</summary>
    private static NotImplementedException NotYet() => new("This file belongs to a pipeline stage not built yet.");
}

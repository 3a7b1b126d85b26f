/*
 * Downloads look up one storage-path column of the session row and copy the stored object into a
 * MemoryStream. The generators build XLSX workbooks in memory from row DTOs, and the parsers turn
 * an uploaded workbook into claim IDs, payer names or participation tuples. All parsing goes
 * through ReadSheet, which loads the first worksheet into header-keyed dictionaries, and most
 * results then pass through Distinct or DistinctBy to drop repeats, ignoring case. The header and
 * file-name constants are shared by generation and parsing, so a file produced here reads back by
 * the same column names. Several interface members throw NotImplementedException.
 */
using System.Linq.Expressions;
using ClosedXML.Excel;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Infrastructure.Services;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Reads a session's stored files back and writes its data validation errors workbook. Sessions are
/// read through the context, so a session of another organization reads as missing. The pipeline
/// stages' issue files are one-sheet workbooks under a header row, which the parsers read back by
/// header text.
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

    /// <summary>
    /// Returns null when the session row is absent or has no intake path, and also when the stored
    /// object is gone.
    /// </summary>
    public async Task<ArAnalysisFileResponse?> GetIntakeFileAsync(Guid sessionId, CancellationToken cancellationToken = default)
    {
        var session = await _context.ARAnalysisSessions.AsNoTracking()
            .Where(s => s.Id == sessionId)
            .Select(s => new { s.IntakeFileName, s.IntakeFileStoragePath })
            .FirstOrDefaultAsync(cancellationToken);
        if (session?.IntakeFileStoragePath == null)
            return null;
        // The download name is the recorded upload name when there is one; otherwise it is the
        // key's last segment, e.g. key "sessions/42/claims.xlsx" gives "claims.xlsx".
        return await ReadStoredAsync(session.IntakeFileStoragePath, session.IntakeFileName ?? Path.GetFileName(session.IntakeFileStoragePath), cancellationToken);
    }

    /// <summary>
    /// Builds the workbook from the given errors, not from storage: each error becomes one row, in
    /// list order, starting at row 2 under the four bold headers. An empty list yields a sheet with
    /// only the header row.
    /// </summary>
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
            // A null RowIndex leaves the Row cell empty instead of writing 0, so errors not tied
            // to a row stay apart from the numbered ones.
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

    /// <summary>
    /// Serves the copy stored on the session row; null for a missing session, a path that was never
    /// set, or a missing stored object.
    /// </summary>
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
        // A using declaration tolerates a null resource, so the null check below is all that is
        // needed when the key no longer resolves.
        await using var stored = await _fileStorage.OpenReadAsync(key, cancellationToken);
        if (stored == null)
            return null;
        var content = new MemoryStream();
        await stored.CopyToAsync(content, cancellationToken);
        // Rewinds so the caller reads the copy from its first byte; the content type is XLSX
        // whatever the stored file is.
        content.Position = 0;
        return new ArAnalysisFileResponse(content, fileName, ArIntakeValidationService.XlsxContentType);
    }

    /// <summary>
    /// These five differ only in the path column they read and the fixed download name, which is
    /// the same name the matching Generate method uses.
    /// </summary>
    public Task<ArAnalysisFileResponse?> GetClaimIntegrityConflictsFileAsync(Guid sessionId, CancellationToken cancellationToken = default)
        => GetSessionFileAsync(sessionId, s => s.ConflictFileStoragePath, ClaimIntegrityConflictsFileName, cancellationToken);

    public Task<ArAnalysisFileResponse?> GetPayerNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default)
        => GetSessionFileAsync(sessionId, s => s.PayerNotFoundFileStoragePath, PayerNotFoundFileName, cancellationToken);

    public Task<ArAnalysisFileResponse?> GetPlanNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default)
        => GetSessionFileAsync(sessionId, s => s.PlanNotFoundFileStoragePath, PlanNotFoundFileName, cancellationToken);

    public Task<ArAnalysisFileResponse?> GetProviderParticipationNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default)
        => GetSessionFileAsync(sessionId, s => s.ProviderParticipationNotFoundFileStoragePath, ProviderParticipationFileName, cancellationToken);

    public Task<ArAnalysisFileResponse?> GetFacilityParticipationNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default)
        => GetSessionFileAsync(sessionId, s => s.FacilityParticipationNotFoundFileStoragePath, FacilityParticipationFileName, cancellationToken);

    /// <summary>
    /// The selector is taken as an expression so EF Core can translate it and the query fetches
    /// only that one column; a null key covers both a missing session and a path never set.
    /// </summary>
    private async Task<ArAnalysisFileResponse?> GetSessionFileAsync(Guid sessionId, Expression<Func<ARAnalysisSession, string?>> path, string fileName, CancellationToken cancellationToken)
    {
        var key = await _context.ARAnalysisSessions.AsNoTracking()
            .Where(s => s.Id == sessionId)
            .Select(path)
            .FirstOrDefaultAsync(cancellationToken);
        return key == null ? null : await ReadStoredAsync(key, fileName, cancellationToken);
    }

    /// <summary>
    /// Cells are written in array order, so each row array must list its thirteen values in the
    /// same order as the headers. The claim ID column comes first and is the one the exclusion
    /// parsers read back.
    /// </summary>
    public ArAnalysisFileResponse GenerateClaimIntegrityConflictsFile(IReadOnlyList<ClaimIntegrityConflictRowDto> rows)
        => Workbook("Claim Integrity Conflicts", ClaimIntegrityConflictsFileName,
            [ClaimIdHeader, "Client Entity Name", "Billing Provider Name", RenderingProviderHeader, "Patient Name", "Patient DOB",
             "Date of Service", PayerHeader, "Primary Plan Name", "Secondary Payer Name", "Secondary Plan Name", "Location Name", "Conflict Reason"],
            rows.Select(r => new[]
            {
                r.ClientClaimId, r.ClientEntityName, r.BillingProviderName, r.RenderingProviderName, r.PatientName, r.PatientDob,
                r.DateOfService, r.PrimaryPayerName, r.PrimaryPlanName, r.SecondaryPayerName, r.SecondaryPlanName, r.LocationName, r.ConflictReason
            }));

    /// <summary>
    /// Its Primary Payer Name and Client Claim ID headers are the ones
    /// TryParsePayerNotFoundExclusionsAndPayerNames looks for.
    /// </summary>
    public ArAnalysisFileResponse GeneratePayerNotFoundFile(IReadOnlyList<PayerNotFoundRowDto> rows)
        => Workbook("Payer Not Found", PayerNotFoundFileName, [PayerHeader, ClaimIdHeader, "Status"],
            rows.Select(r => new[] { r.PrimaryPayerName, r.ClientClaimId, r.Status }));

    /// <summary>
    /// Written with the Client Claim ID header that TryParsePlanNotFoundExclusions requires.
    /// </summary>
    public ArAnalysisFileResponse GeneratePlanNotFoundFile(IReadOnlyList<PlanNotFoundRowDto> rows)
        => Workbook("Plan Not Found", PlanNotFoundFileName, [PayerHeader, PlanHeader, "Plan ID", ClaimIdHeader, "Status"],
            rows.Select(r => new[] { r.PrimaryPayerName, r.PlanName, r.PlanId, r.ClientClaimId, r.Status }));

    /// <summary>
    /// The name, payer, plan and participation status headers match what ParticipationRows reads;
    /// the other columns are not read by the parsers in this class.
    /// </summary>
    public ArAnalysisFileResponse GenerateRenderingProviderParticipationPendingFile(IReadOnlyList<RenderingProviderParticipationPendingRowDto> rows)
        => Workbook("Provider Participation", ProviderParticipationFileName,
            [RenderingProviderHeader, PayerHeader, PlanHeader, "Plan State", "Plan ID Prefix", "Plan Type", "DOS Range", ParticipationStatusHeader, "Status"],
            rows.Select(r => new[] { r.RenderingProviderName, r.PrimaryPayerName, r.PlanName, r.PlanState, r.PlanIdPrefix, r.PlanType, r.DosRange, r.ParticipationStatus, r.Status }));

    /// <summary>
    /// Same layout as the rendering provider file, except that Facility Name replaces the first
    /// header.
    /// </summary>
    public ArAnalysisFileResponse GenerateFacilityParticipationPendingFile(IReadOnlyList<FacilityParticipationPendingRowDto> rows)
        => Workbook("Facility Participation", FacilityParticipationFileName,
            [FacilityHeader, PayerHeader, PlanHeader, "Plan State", "Plan ID Prefix", "Plan Type", "DOS Range", ParticipationStatusHeader, "Status"],
            rows.Select(r => new[] { r.FacilityName, r.PrimaryPayerName, r.PlanName, r.PlanState, r.PlanIdPrefix, r.PlanType, r.DosRange, r.ParticipationStatus, r.Status }));

    /// <summary>
    /// Returns an empty list both for an unreadable file and for one without a claim ID column;
    /// unlike the TryParse methods it reports no error.
    /// </summary>
    public IReadOnlyList<string> ParseClaimIntegrityConflictsExclusions(Stream fileStream)
        => ClaimIds(ReadSheet(fileStream));

    public (IReadOnlyList<string> Exclusions, IReadOnlyList<string> PayerNamesToExclude, string? Error) TryParsePayerNotFoundExclusionsAndPayerNames(Stream fileStream)
    {
        var sheet = ReadSheet(fileStream);
        if (sheet == null)
            return ([], [], NotAWorkbook);
        var claimColumn = ClaimIdColumn(sheet);
        // Fails only when neither a claim ID column nor the payer column exists; when just one of
        // them exists, lookups of the other return null.
        if (claimColumn == null && !sheet.Columns.Contains(ExcelSheet.Key(PayerHeader)))
            return ([], [], $"The file needs a '{ClaimIdHeader}' or '{PayerHeader}' column.");

        // A row naming a claim excludes that claim; a row naming only a payer excludes every claim
        // of that payer.
        var claimIds = new List<string>();
        var payerNames = new List<string>();
        foreach (var row in sheet.Rows)
        {
            // A row with both a claim ID and a payer counts only as a claim exclusion; with no
            // claim column, every row falls through to the payer check.
            var claimId = claimColumn == null ? null : row.GetValueOrDefault(claimColumn);
            if (claimId != null)
                claimIds.Add(claimId);
            else if (row.GetValueOrDefault(ExcelSheet.Key(PayerHeader)) is { } payerName)
                payerNames.Add(payerName);
        }
        // Each list is trimmed and de-duplicated ignoring case; e.g. payer cells "Payer X" and
        // "payer x " give just "Payer X".
        return (Distinct(claimIds), Distinct(payerNames), null);
    }

    /// <summary>
    /// A missing stored object gives an empty list rather than null; ToList reads every row before
    /// the stream is disposed at the end of the method.
    /// </summary>
    public async Task<IReadOnlyList<(string IntakeClaimId, string IntakePayerName)>> ReadIntakeClaimIdAndPayerNamesAsync(string intakeFileStoragePath, CancellationToken cancellationToken = default)
    {
        await using var stream = await _fileStorage.OpenReadAsync(intakeFileStoragePath, cancellationToken);
        if (stream == null)
            return [];
        return ArIntakeReader.Read(stream).Select(r => (r.ClientClaimId, r.PrimaryPayerName)).ToList();
    }

    /// <summary>
    /// Requires a claim ID column, so a file with only payer names is rejected here, unlike in the
    /// payer-not-found parser.
    /// </summary>
    public (IReadOnlyList<string> Exclusions, string? Error) TryParsePlanNotFoundExclusions(Stream fileStream)
    {
        var sheet = ReadSheet(fileStream);
        if (sheet == null)
            return ([], NotAWorkbook);
        if (ClaimIdColumn(sheet) == null)
            return ([], $"The file needs a '{ClaimIdHeader}' column.");
        return (ClaimIds(sheet), null);
    }

    /// <summary>
    /// One tuple per non-blank row in sheet order, duplicates included, with a missing cell or
    /// column read as an empty string; an unreadable file gives an empty list.
    /// </summary>
    public IReadOnlyList<(string IntakeProviderKey, string IntakePayerKey, string IntakePlanName, string AnalystStatus)> ParseRenderingProviderParticipationResolveRows(Stream fileStream)
        => ParticipationRows(ReadSheet(fileStream), RenderingProviderHeader);

    /// <summary>
    /// The same rows cut to name, payer and plan, keeping one per combination compared in lower
    /// case.
    /// </summary>
    public IReadOnlyList<(string IntakeProviderKey, string IntakePayerKey, string IntakePlanName)> ParseAllProviderParticipationCombos(Stream fileStream)
        => Combos(ReadSheet(fileStream), RenderingProviderHeader);

    /// <summary>
    /// Reads claim IDs exactly as ParseClaimIntegrityConflictsExclusions does.
    /// </summary>
    public IReadOnlyList<string> ParseFacilityParticipationExclusions(Stream fileStream)
        => ClaimIds(ReadSheet(fileStream));

    public IReadOnlyList<(string IntakeFacilityKey, string IntakePayerKey, string IntakePlanName, string AnalystStatus)> ParseFacilityParticipationResolveRows(Stream fileStream)
        => ParticipationRows(ReadSheet(fileStream), FacilityHeader);

    public IReadOnlyList<(string IntakeFacilityKey, string IntakePayerKey, string IntakePlanName)> ParseAllFacilityParticipationCombos(Stream fileStream)
        => Combos(ReadSheet(fileStream), FacilityHeader);

    /// <summary>
    /// The given column name is keyed through ExcelSheet.Key like the fixed headers; a missing
    /// column or an unreadable file yields an empty list.
    /// </summary>
    public IReadOnlyList<string> ParseAllClaimIdsFromExcel(Stream fileStream, string idColumnName)
    {
        var sheet = ReadSheet(fileStream);
        return sheet == null ? [] : Distinct(sheet.Rows.Select(r => r.GetValueOrDefault(ExcelSheet.Key(idColumnName))));
    }

    /// <summary>
    /// Each member from here to the constants throws NotImplementedException when called. The two
    /// that return Task are not async, so they throw at the call itself instead of returning a
    /// faulted task.
    /// </summary>
    public IReadOnlyList<ClaimIntegrityConflictRowDto> ParseClaimIntegrityResolveRows(Stream fileStream) => throw NotRead();
    public IReadOnlyList<string> ParsePayerNotFoundExclusions(Stream fileStream) => throw NotRead();
    public (IReadOnlyList<string> Exclusions, string? Error) TryParsePayerNotFoundExclusions(Stream fileStream) => throw NotRead();
    public IReadOnlyList<(string IntakePayerName, string IntakePayerId)> ParsePayerNotFoundResolveRows(Stream fileStream) => throw NotRead();
    public IReadOnlyList<string> ParsePlanNotFoundExclusions(Stream fileStream) => throw NotRead();
    public IReadOnlyList<(string IntakePayerName, string IntakePlanDescription, string IntakePlanTypeCode, string IntakePlanId)> ParsePlanNotFoundResolveRows(Stream fileStream) => throw NotRead();
    public IReadOnlyList<string> ParseRenderingProviderParticipationExclusions(Stream fileStream) => throw NotRead();
    public IReadOnlyList<string> ParsePayerNamesFromPayerNotFoundFile(Stream fileStream) => throw NotRead();
    public IReadOnlyList<(string IntakePayerKey, string IntakePlanDescription, string IntakePlanTypeCode)> ParsePlanNotFoundFileToGetPayerPlanKeys(Stream fileStream) => throw NotRead();
    public Task<IReadOnlyList<(string IntakeClaimId, string IntakePayerName, string IntakePlanDescription, string IntakePlanTypeCode)>> ReadIntakeClaimIdPayerPlanAsync(string intakeFileStoragePath, CancellationToken cancellationToken = default) => throw NotRead();
    public IReadOnlyList<(string IntakePayerKey, string IntakePlanName, string IntakeProviderKey)> ParseProviderParticipationFileToGetProviderPayerPlanKeys(Stream fileStream) => throw NotRead();
    public Task<IReadOnlyList<(string IntakeClaimId, string IntakePayerName, string IntakePlanName, string IntakeProviderName)>> ReadIntakeClaimIdProviderPayerPlanAsync(string intakeFileStoragePath, CancellationToken cancellationToken = default) => throw NotRead();

    /// <summary>
    /// File names shared by the generators and the stored-file downloads, so a downloaded issue
    /// file keeps the name it was generated with.
    /// </summary>
    private const string ClaimIntegrityConflictsFileName = "ClaimIntegrityConflicts.xlsx";
    private const string PayerNotFoundFileName = "PayerNotFound.xlsx";
    private const string PlanNotFoundFileName = "PlanNotFound.xlsx";
    private const string ProviderParticipationFileName = "RenderingProviderParticipationNotFound.xlsx";
    private const string FacilityParticipationFileName = "FacilityParticipationNotFound.xlsx";
    /// <summary>
    /// Header texts shared by the generators and the parsers; changing one changes both what is
    /// written and what is looked for, so files made with the old text would no longer be read.
    /// </summary>
    private const string ClaimIdHeader = "Client Claim ID";
    private const string PayerHeader = "Primary Payer Name";
    private const string PlanHeader = "Plan Name";
    private const string RenderingProviderHeader = "Rendering Provider Name";
    private const string FacilityHeader = "Facility Name";
    private const string ParticipationStatusHeader = "Participation Status";
    private const string NotAWorkbook = "The file could not be read as an Excel workbook.";

    /// <summary>Claim IDs are read from "Client Claim ID", or "Intake Claim ID" in a list of claims made by hand.</summary>
    private static readonly string[] ClaimIdHeaders = [ExcelSheet.Key(ClaimIdHeader), ExcelSheet.Key("Intake Claim ID")];

    /// <summary>The first sheet of an uploaded file: its header keys and its filled rows as trimmed text by header key.</summary>
    private sealed record Sheet(IReadOnlySet<string> Columns, IReadOnlyList<Dictionary<string, string?>> Rows);

    /// <summary>
    /// The workbook is disposed on return, so every cell is copied into dictionaries first. Returns
    /// null only when ExcelSheet.Open does, which the TryParse methods report as NotAWorkbook. Only
    /// the first worksheet is read, with row 1 as the header row.
    /// </summary>
    private static Sheet? ReadSheet(Stream stream)
    {
        using var workbook = ExcelSheet.Open(stream);
        if (workbook == null)
            return null;
        var worksheet = workbook.Worksheets.First();
        var columns = ExcelSheet.Headers(worksheet.Row(1));
        var rows = new List<Dictionary<string, string?>>();
        // An empty sheet gives 0, so the loop never runs and the Sheet has headers but no rows.
        var lastRow = worksheet.LastRowUsed()?.RowNumber() ?? 0;
        for (var r = 2; r <= lastRow; r++)
        {
            var row = worksheet.Row(r);
            // Blank rows are skipped, so gaps in a file add no empty dictionaries.
            if (ExcelSheet.IsBlank(row))
                continue;
            // Every row holds an entry for every header key, possibly null, so a lookup misses
            // only when the column itself is absent.
            rows.Add(columns.Keys.ToDictionary(key => key, key => ExcelSheet.Text(row, columns, key)));
        }
        return new Sheet(columns.Keys.ToHashSet(), rows);
    }

    /// <summary>
    /// Tries the headers in ClaimIdHeaders order, so Client Claim ID wins when both columns are
    /// present.
    /// </summary>
    private static string? ClaimIdColumn(Sheet sheet) => ClaimIdHeaders.FirstOrDefault(sheet.Columns.Contains);

    private static IReadOnlyList<string> ClaimIds(Sheet? sheet)
    {
        // A null sheet and a sheet without a claim ID column both give an empty list.
        var column = sheet == null ? null : ClaimIdColumn(sheet);
        return column == null ? [] : Distinct(sheet!.Rows.Select(r => r.GetValueOrDefault(column)));
    }

    /// <summary>Non-blank values, trimmed, once each ignoring case.</summary>
    private static IReadOnlyList<string> Distinct(IEnumerable<string?> values)
        => values.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v!.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Unlike ClaimIds, this keeps duplicates and rows whose name cell is empty.
    /// </summary>
    private static IReadOnlyList<(string, string, string, string)> ParticipationRows(Sheet? sheet, string nameHeader)
        => sheet == null
            ? []
            : sheet.Rows.Select(r => (
                    r.GetValueOrDefault(ExcelSheet.Key(nameHeader)) ?? string.Empty,
                    r.GetValueOrDefault(ExcelSheet.Key(PayerHeader)) ?? string.Empty,
                    r.GetValueOrDefault(ExcelSheet.Key(PlanHeader)) ?? string.Empty,
                    r.GetValueOrDefault(ExcelSheet.Key(ParticipationStatusHeader)) ?? string.Empty))
                .ToList();

    /// <summary>
    /// DistinctBy keeps the first row of each combination with its original casing; e.g. ("Provider
    /// A", "Payer B", "Plan C") followed by ("provider a", "PAYER B", "plan c") gives only the
    /// first.
    /// </summary>
    private static IReadOnlyList<(string, string, string)> Combos(Sheet? sheet, string nameHeader)
        => ParticipationRows(sheet, nameHeader)
            .Select(r => (r.Item1, r.Item2, r.Item3))
            .DistinctBy(r => (r.Item1.ToLowerInvariant(), r.Item2.ToLowerInvariant(), r.Item3.ToLowerInvariant()))
            .ToList();

    /// <summary>A one-sheet workbook of text cells under a bold header row.</summary>
    private static ArAnalysisFileResponse Workbook(string sheetName, string fileName, IReadOnlyList<string> headers, IEnumerable<string?[]> rows)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add(sheetName);
        for (var c = 0; c < headers.Count; c++)
        {
            sheet.Cell(1, c + 1).Value = headers[c];
            sheet.Cell(1, c + 1).Style.Font.Bold = true;
        }
        // Data starts on row 2 under the header row; a null value is written as an empty text
        // cell.
        var r = 2;
        foreach (var row in rows)
        {
            for (var c = 0; c < row.Length; c++)
                sheet.Cell(r, c + 1).Value = row[c] ?? string.Empty;
            r++;
        }
        sheet.Columns().AdjustToContents();

        var content = new MemoryStream();
        workbook.SaveAs(content);
        // Rewinds the stream so the response is read from its start.
        content.Position = 0;
        return new ArAnalysisFileResponse(content, fileName, ArIntakeValidationService.XlsxContentType);
    }

    /// <summary>The parsers that nothing calls are not written.</summary>
    private static NotImplementedException NotRead() => new("Nothing reads this file format.");
}

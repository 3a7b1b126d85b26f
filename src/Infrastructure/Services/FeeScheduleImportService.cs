/*
 * Validates each data row of an uploaded fee schedule sheet and upserts it into one schedule's
 * lines; it also builds the blank templates for each schedule type. ImportLinesAsync checks the
 * extension, opens the workbook, maps the headers of the first used row and requires CPT/HCPCS and
 * Fee Amount. It loads the schedule's lines into a dictionary by LineKey, gathers all of a row's
 * errors before skipping or applying it, and makes one SaveChangesAsync at the end.
 */
using ClosedXML.Excel;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Services;

/// <summary>
/// Imports fee schedule lines from the first sheet of an .xlsx file. Rows that break a rule are
/// reported by row number and skipped; the others are saved. A row whose ZIP, code and modifier
/// match a line of the schedule updates that line.
/// </summary>
public class FeeScheduleImportService : IFeeScheduleImportService
{
    private const string Zip = "ZIP";
    private const string Cpt = "CPT/HCPCS";
    private const string Modifier = "Modifier";
    private const string FeeAmount = "Fee Amount";
    private const string Rv = "RV";
    private const string Pctc = "PC/TC Indicator";

    private static readonly string[] Percentiles =
        ["Fee 50th", "Fee 60th", "Fee 70th", "Fee 75th", "Fee 80th", "Fee 85th", "Fee 90th", "Fee 95th"];

    private readonly IApplicationDbContext _context;

    public FeeScheduleImportService(IApplicationDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// CPT/HCPCS and Modifier, plus ZIP in the UCR template, get text format so Excel keeps codes
    /// as typed. Only the UCR template has the ZIP and percentile columns.
    /// </summary>
    public byte[] GetMedicareLinesTemplate() =>
        ExcelSheet.Template("Medicare Fee Schedule", [Cpt, Modifier, Pctc, Rv, FeeAmount], Cpt, Modifier);

    public byte[] GetUCRLinesTemplate() =>
        ExcelSheet.Template("UCR Fee Schedule", [Zip, Cpt, Modifier, FeeAmount, .. Percentiles], Zip, Cpt, Modifier);

    public byte[] GetMVALinesTemplate() =>
        ExcelSheet.Template("MVA Fee Schedule", [Cpt, Modifier, Rv, FeeAmount], Cpt, Modifier);

    public byte[] GetWCLinesTemplate() =>
        ExcelSheet.Template("WC Fee Schedule", [Cpt, Modifier, Rv, FeeAmount], Cpt, Modifier);

    public async Task<FeeScheduleLineImportResult> ImportLinesAsync(
        Guid feeScheduleId, Stream fileStream, string fileName, CancellationToken cancellationToken = default)
    {
        if (!ExcelSheet.IsXlsx(fileName))
            return new FeeScheduleLineImportResult(false, 0, ["Only .xlsx files can be imported."]);

        using var workbook = ExcelSheet.Open(fileStream);
        var sheet = workbook?.Worksheets.FirstOrDefault();
        if (sheet == null)
            return new FeeScheduleLineImportResult(false, 0, ["The file is not a readable .xlsx workbook."]);

        // The header row is the first used row, which need not be row 1; data rows are the used
        // rows below it.
        var headerRow = sheet.FirstRowUsed();
        var columns = headerRow == null ? new Dictionary<string, int>() : ExcelSheet.Headers(headerRow);
        var missing = new[] { Cpt, FeeAmount }.Where(h => !columns.ContainsKey(ExcelSheet.Key(h))).ToList();
        if (missing.Count > 0)
            return new FeeScheduleLineImportResult(false, 0, [$"Missing column(s): {string.Join(", ", missing)}."]);

        // Existing lines are loaded once and keyed without regard to case by ZIP, code and
        // modifier. If the schedule already holds duplicates of a key, only the first is updated.
        var lines = (await _context.FeeScheduleLines
                .Where(l => l.FeeScheduleId == feeScheduleId)
                .ToListAsync(cancellationToken))
            .GroupBy(l => LineKey(l.Zip, l.CptHcpcs, l.Modifier))
            .ToDictionary(g => g.Key, g => g.First());

        var errors = new List<string>();
        var imported = 0;
        // headerRow cannot be null here: with no header row the column map is empty, so the
        // missing-column check has already returned.
        foreach (var row in sheet.RowsUsed().Where(r => r.RowNumber() > headerRow!.RowNumber()))
        {
            if (ExcelSheet.IsBlank(row))
                continue;

            var rowErrors = new List<string>();
            var zip = ExcelSheet.Zip(row, columns, Zip);
            var cpt = ExcelSheet.Text(row, columns, Cpt);
            var modifier = ExcelSheet.Text(row, columns, Modifier);

            if (cpt == null)
                rowErrors.Add($"{Cpt} is required");
            else if (cpt.Length > 20)
                rowErrors.Add($"{Cpt} must be 20 characters or fewer");
            if (modifier is { Length: > 10 })
                rowErrors.Add($"{Modifier} must be 10 characters or fewer");

            // TryDecimal returns false after recording its own 'not a number' error, so the
            // required and negative checks run only for a blank or numeric cell.
            if (ExcelSheet.TryDecimal(row, columns, FeeAmount, rowErrors, out var fee))
            {
                if (fee == null)
                    rowErrors.Add($"{FeeAmount} is required");
                else if (fee < 0)
                    rowErrors.Add($"{FeeAmount} must not be negative");
            }

            // A blank RV gives null, and null < 0 is false, so a missing RV passes.
            if (ExcelSheet.TryDecimal(row, columns, Rv, rowErrors, out var rv) && rv < 0)
                rowErrors.Add($"{Rv} must not be negative");

            var pctc = ReadPctc(ExcelSheet.Text(row, columns, Pctc), rowErrors);

            // Percentiles are read even when their columns are absent, which only yields nulls.
            // Their parse errors still reject the row.
            var percentiles = new decimal?[Percentiles.Length];
            for (var i = 0; i < Percentiles.Length; i++)
                ExcelSheet.TryDecimal(row, columns, Percentiles[i], rowErrors, out percentiles[i]);

            if (rowErrors.Count > 0)
            {
                errors.Add($"Row {row.RowNumber()}: {string.Join("; ", rowErrors)}.");
                continue;
            }

            // Example: no ZIP, code 'g0283' and no modifier give the key '|G0283|', which matches
            // a stored line 'G0283' with a null ZIP and modifier.
            var key = LineKey(zip, cpt!, modifier);
            if (!lines.TryGetValue(key, out var line))
            {
                line = new FeeScheduleLine { Id = Guid.NewGuid(), FeeScheduleId = feeScheduleId, Zip = zip, CptHcpcs = cpt!, Modifier = modifier };
                _context.FeeScheduleLines.Add(line);
                // Adding the new line to the dictionary makes a later row with the same key update
                // it, so the last such row's values win.
                lines[key] = line;
            }

            // Columns the file lacks leave an updated line's values as they were.
            line.FeeAmount = fee!.Value;
            if (Has(columns, Rv)) line.Rv = rv;
            if (Has(columns, Pctc)) line.PctcIndicator = pctc;
            if (Has(columns, Percentiles[0])) line.Fee50th = percentiles[0];
            if (Has(columns, Percentiles[1])) line.Fee60th = percentiles[1];
            if (Has(columns, Percentiles[2])) line.Fee70th = percentiles[2];
            if (Has(columns, Percentiles[3])) line.Fee75th = percentiles[3];
            if (Has(columns, Percentiles[4])) line.Fee80th = percentiles[4];
            if (Has(columns, Percentiles[5])) line.Fee85th = percentiles[5];
            if (Has(columns, Percentiles[6])) line.Fee90th = percentiles[6];
            if (Has(columns, Percentiles[7])) line.Fee95th = percentiles[7];
            imported++;
        }

        // Accepted rows are saved even when other rows had errors; the result then reports failure
        // together with the count and the messages.
        await _context.SaveChangesAsync(cancellationToken);
        return new FeeScheduleLineImportResult(errors.Count == 0, imported, errors);
    }

    private static bool Has(Dictionary<string, int> columns, string header) => columns.ContainsKey(ExcelSheet.Key(header));

    private static string LineKey(string? zip, string cpt, string? modifier) =>
        $"{zip}|{cpt}|{modifier}".ToUpperInvariant();

    /// <summary>The indicator as CMS numbers it (0 to 9) or by name.</summary>
    private static PctcIndicator? ReadPctc(string? text, List<string> errors)
    {
        if (text == null)
            return null;
        if (int.TryParse(text, out var number) && Enum.IsDefined(typeof(PctcIndicator), number))
            return (PctcIndicator)number;
        // A number that is not a defined member never reaches the name parse, because
        // Enum.TryParse would accept any numeric text; it ends in the error instead.
        if (!int.TryParse(text, out _) && Enum.TryParse<PctcIndicator>(text, true, out var named) && Enum.IsDefined(named))
            return named;
        errors.Add($"{Pctc} '{text}' is not valid (0 to 9)");
        return null;
    }
}

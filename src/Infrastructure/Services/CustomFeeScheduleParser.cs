/*
 * Turns an uploaded workbook into fee lines plus per-row error messages, and builds the matching
 * blank template. ParseAsync opens the stream and maps the header texts in row 1 to column
 * numbers. It then walks rows 2 through the last used row, reading cells through Text and amounts
 * through TryNumber. A row with an error adds its messages and yields no line; every other row
 * becomes a parsed line. All work is synchronous and is wrapped in completed tasks.
 */
using System.Globalization;
using ClosedXML.Excel;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Infrastructure.Services;

/// <summary>
/// Reads a custom fee schedule workbook: the first sheet, a header row naming the CPT, Modifier,
/// Relative Value and Fee columns, then one fee line a row. Blank rows are skipped; CPT and Fee
/// are required, Modifier and Relative Value optional.
/// </summary>
public class CustomFeeScheduleParser : ICustomFeeScheduleParser
{
    private static readonly string[] Headers = ["CPT", "Modifier", "Relative Value", "Fee"];

    public Task<CustomFeeScheduleParseResult> ParseAsync(Stream fileStream, CancellationToken cancellationToken = default)
    {
        XLWorkbook workbook;
        try
        {
            workbook = new XLWorkbook(fileStream);
        }
        catch (Exception)
        {
            return Task.FromResult(Failed("The file is not a readable Excel workbook."));
        }

        using (workbook)
        {
            var sheet = workbook.Worksheets.First();
            // Header keys drop spaces and are upper-cased, so 'relative value' and 'RelativeValue'
            // both map to RELATIVEVALUE. When two headers normalize alike, the first cell of the
            // group keeps the key.
            var columns = sheet.Row(1).CellsUsed()
                .GroupBy(c => Normalize(c.GetString()))
                .ToDictionary(g => g.Key, g => g.First().Address.ColumnNumber);

            var cptColumn = columns.GetValueOrDefault(Normalize("CPT"));
            var feeColumn = columns.GetValueOrDefault(Normalize("Fee"));
            // GetValueOrDefault gives 0 for an absent header, and 0 is also the no-column marker
            // that Text turns into null, so optional columns need no separate check.
            if (cptColumn == 0 || feeColumn == 0)
                return Task.FromResult(Failed("The header row must name a CPT and a Fee column."));
            var modifierColumn = columns.GetValueOrDefault(Normalize("Modifier"));
            var relativeValueColumn = columns.GetValueOrDefault(Normalize("Relative Value"));

            var lines = new List<CustomFeeScheduleParsedLine>();
            var errors = new List<string>();
            var rowCount = 0;
            // With no used rows, LastRowUsed is null and lastRow falls back to 1, so the loop
            // never runs and the result is a success with zero rows.
            var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;

            for (var rowNumber = 2; rowNumber <= lastRow; rowNumber++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var row = sheet.Row(rowNumber);
                if (row.IsEmpty())
                    continue;
                // rowCount counts every non-empty data row, including rows rejected for errors.
                rowCount++;

                var cpt = Text(row, cptColumn);
                var modifier = Text(row, modifierColumn);
                var feeText = Text(row, feeColumn);
                var relativeValueText = Text(row, relativeValueColumn);

                var rowErrors = new List<string>();
                if (cpt is null)
                    rowErrors.Add($"Row {rowNumber}: CPT is required.");

                decimal fee = 0;
                if (feeText is null)
                    rowErrors.Add($"Row {rowNumber}: Fee is required.");
                else if (!TryNumber(feeText, out fee))
                    rowErrors.Add($"Row {rowNumber}: Fee '{feeText}' is not a number.");

                decimal? relativeValue = null;
                if (relativeValueText is not null)
                {
                    if (TryNumber(relativeValueText, out var rv))
                        relativeValue = rv;
                    else
                        rowErrors.Add($"Row {rowNumber}: Relative Value '{relativeValueText}' is not a number.");
                }

                // A row with an error contributes no line, but the loop goes on, so one upload
                // reports all its bad rows together.
                if (rowErrors.Count > 0)
                {
                    errors.AddRange(rowErrors);
                    continue;
                }

                lines.Add(new CustomFeeScheduleParsedLine(cpt!, modifier, relativeValue, fee));
            }

            // Success means no row errors; the valid lines are returned even when it is false.
            return Task.FromResult(new CustomFeeScheduleParseResult(errors.Count == 0, rowCount, lines, errors));
        }
    }

    public Task<CustomFeeScheduleTemplateResponse> GetTemplateAsync(CancellationToken cancellationToken = default)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Custom Fee Schedule");
        for (var i = 0; i < Headers.Length; i++)
            sheet.Cell(1, i + 1).Value = Headers[i];
        sheet.Row(1).Style.Font.Bold = true;

        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return Task.FromResult(new CustomFeeScheduleTemplateResponse(
            stream.ToArray(),
            "CustomFeeScheduleTemplate.xlsx",
            ExcelSheet.ContentType));
    }

    private static CustomFeeScheduleParseResult Failed(string error) => new(false, 0, [], [error]);

    private static string Normalize(string header) => header.Replace(" ", string.Empty).Trim().ToUpperInvariant();

    private static string? Text(IXLRow row, int column)
    {
        if (column == 0)
            return null;
        // Number cells are formatted through decimal with the invariant culture, so a cell holding
        // 45 yields '45' and not a culture-dependent form.
        var value = row.Cell(column).Value;
        var text = (value.IsNumber
            ? ((decimal)value.GetNumber()).ToString(CultureInfo.InvariantCulture)
            : value.ToString(CultureInfo.InvariantCulture)).Trim();
        return text.Length == 0 ? null : text;
    }

    /// <summary>
    /// Dollar signs and thousands separators are stripped first, so '$1,234.50' becomes '1234.50'
    /// and parses to 1234.50.
    /// </summary>
    private static bool TryNumber(string text, out decimal value) =>
        decimal.TryParse(text.Replace("$", string.Empty).Replace(",", string.Empty), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
}

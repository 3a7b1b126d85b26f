using System.Globalization;
using ClosedXML.Excel;
using MeldaLix.Application.Common.Models;
using static MeldaLix.Infrastructure.ArAnalysis.ArIntakeColumns;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Reads the claim lines of an intake workbook (first sheet, headers in row 1) into rows indexed by
/// their sheet row number. Dates read as MM/dd/yyyy, numbers in invariant form; a missing optional
/// column or empty optional cell reads as null, a missing required one as an empty string.
/// </summary>
public static class ArIntakeRowReader
{
    public static IReadOnlyList<ArIntakeRowDto> Read(Stream intakeStream)
    {
        using var workbook = new XLWorkbook(intakeStream);
        var sheet = workbook.Worksheets.First();
        var lastColumn = sheet.LastColumnUsed()?.ColumnNumber() ?? 0;
        var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 0;

        var headerIndex = new Dictionary<string, int>();
        for (var c = 1; c <= lastColumn; c++)
            headerIndex.TryAdd(Normalize(sheet.Cell(1, c).GetFormattedString()), c);
        var columns = All.Select(column => headerIndex.TryGetValue(Normalize(column.Header), out var index) ? index : 0).ToArray();

        var rows = new List<ArIntakeRowDto>();
        for (var r = 2; r <= lastRow; r++)
        {
            if (Enumerable.Range(1, lastColumn).All(c => string.IsNullOrWhiteSpace(sheet.Cell(r, c).GetFormattedString())))
                continue;

            var v = columns.Select(c => c == 0 ? null : Text(sheet.Cell(r, c))).ToArray();
            string Req(int i) => v[i] ?? string.Empty;
            rows.Add(new ArIntakeRowDto(r,
                Req(0), Req(1), Req(2), Req(3), Req(4), Req(5), Req(6), Req(7), Req(8), Req(9), Req(10), Req(11), Req(12),
                Req(13), Req(14), Req(15), Req(16), Req(17), Req(18), Req(19), Req(20), Req(21), Req(22), Req(23),
                v[24], v[25], v[26], v[27], v[28], v[29], v[30], v[31], v[32], v[33], v[34]));
        }
        return rows;
    }

    /// <summary>An intake amount or number: currency signs and thousands separators allowed; null when empty or unreadable.</summary>
    public static decimal? Amount(string? text) =>
        decimal.TryParse(text?.Replace("$", string.Empty).Trim(), NumberStyles.Currency, CultureInfo.InvariantCulture, out var value)
            ? value
            : null;

    private static string? Text(IXLCell cell)
    {
        var value = cell.Value;
        var text = value.IsDateTime
            ? value.GetDateTime().ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)
            : value.IsNumber
                ? value.GetNumber().ToString(CultureInfo.InvariantCulture)
                : cell.GetFormattedString().Trim();
        return text.Length == 0 ? null : text;
    }
}

using System.Globalization;
using ClosedXML.Excel;
using MeldaLix.Application.Common.Models;
using static MeldaLix.Infrastructure.ArAnalysis.ArIntakeColumns;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Reads the claim rows of an intake workbook that passed validation. Dates come back as
/// MM/dd/yyyy and numbers in invariant form whatever the cell's format; a missing optional column
/// reads as blank (required) or null (optional).
/// </summary>
public static class ArIntakeReader
{
    public static IReadOnlyList<ArIntakeRowDto> Read(Stream intakeStream)
    {
        using var workbook = new XLWorkbook(intakeStream);
        var sheet = workbook.Worksheets.First();
        var lastColumn = sheet.LastColumnUsed()?.ColumnNumber() ?? 0;
        var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 0;

        var headerIndex = new Dictionary<string, int>();
        for (var c = 1; c <= lastColumn; c++)
        {
            var header = Normalize(sheet.Cell(1, c).GetFormattedString());
            if (header.Length > 0)
                headerIndex.TryAdd(header, c);
        }

        var rows = new List<ArIntakeRowDto>();
        for (var r = 2; r <= lastRow; r++)
        {
            if (Enumerable.Range(1, lastColumn).All(c => string.IsNullOrWhiteSpace(sheet.Cell(r, c).GetFormattedString())))
                continue;

            // Values in template order, one for each column of ArIntakeColumns.All.
            var values = All.Select(column => headerIndex.TryGetValue(Normalize(column.Header), out var index)
                    ? Value(sheet.Cell(r, index))
                    : null)
                .ToArray();
            // A ZIP code typed as a number loses its leading zeros.
            if (values[20] is { Length: < 5 } zip && zip.All(char.IsDigit))
                values[20] = zip.PadLeft(5, '0');
            string Required(int i) => values[i] ?? string.Empty;

            rows.Add(new ArIntakeRowDto(
                r, Required(0), Required(1), Required(2), Required(3), Required(4), Required(5), Required(6),
                Required(7), Required(8), Required(9), Required(10), Required(11), Required(12), Required(13),
                Required(14), Required(15), Required(16), Required(17), Required(18), Required(19), Required(20),
                Required(21), Required(22), Required(23),
                values[24], values[25], values[26], values[27], values[28], values[29], values[30], values[31],
                values[32], values[33], values[34]));
        }
        return rows;
    }

    private static string? Value(IXLCell cell)
    {
        var value = cell.Value;
        if (value.IsDateTime)
            return value.GetDateTime().ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        if (value.IsNumber)
            return value.GetNumber().ToString(CultureInfo.InvariantCulture);
        var text = cell.GetFormattedString().Trim();
        return text.Length == 0 ? null : text;
    }
}

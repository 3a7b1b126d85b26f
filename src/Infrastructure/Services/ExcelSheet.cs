using System.Globalization;
using ClosedXML.Excel;

namespace MeldaLix.Infrastructure.Services;

/// <summary>
/// Reading and writing of the single-sheet .xlsx files the imports take: a header row, then one
/// record a row. Columns are found by header text, ignoring case, spaces and punctuation.
/// </summary>
internal static class ExcelSheet
{
    public const string ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    /// <summary>A workbook with one sheet holding the header row; the named columns keep text as typed.</summary>
    public static byte[] Template(string sheetName, IReadOnlyList<string> headers, params string[] textColumns)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add(sheetName);
        for (var i = 0; i < headers.Count; i++)
        {
            var cell = sheet.Cell(1, i + 1);
            cell.Value = headers[i];
            cell.Style.Font.Bold = true;
            if (textColumns.Contains(headers[i]))
                sheet.Column(i + 1).Style.NumberFormat.Format = "@";
        }
        sheet.SheetView.FreezeRows(1);
        sheet.Columns(1, headers.Count).AdjustToContents();

        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }

    public static bool IsXlsx(string? fileName) =>
        string.Equals(Path.GetExtension(fileName), ".xlsx", StringComparison.OrdinalIgnoreCase);

    /// <summary>Opens the upload; null when it is not a readable workbook.</summary>
    public static XLWorkbook? Open(Stream stream)
    {
        try
        {
            if (!stream.CanSeek)
            {
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                stream = copy;
            }
            return new XLWorkbook(stream);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static string Key(string header) =>
        new string(header.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

    /// <summary>Column numbers of the header row, by <see cref="Key"/> of their text.</summary>
    public static Dictionary<string, int> Headers(IXLRow headerRow)
    {
        var columns = new Dictionary<string, int>();
        foreach (var cell in headerRow.CellsUsed())
        {
            var key = Key(cell.GetFormattedString());
            if (key.Length > 0)
                columns.TryAdd(key, cell.Address.ColumnNumber);
        }
        return columns;
    }

    /// <summary>The trimmed text of a cell; null when it is blank.</summary>
    public static string? Text(IXLRow row, Dictionary<string, int> columns, string header)
    {
        if (!columns.TryGetValue(Key(header), out var column))
            return null;
        var text = row.Cell(column).GetFormattedString().Trim();
        return text.Length == 0 ? null : text;
    }

    /// <summary>A ZIP code; a number cell that lost its leading zeros gets them back.</summary>
    public static string? Zip(IXLRow row, Dictionary<string, int> columns, string header)
    {
        var text = Text(row, columns, header);
        if (text != null && columns.TryGetValue(Key(header), out var column) && row.Cell(column).Value.IsNumber)
            text = text.PadLeft(5, '0');
        return text;
    }

    /// <summary>
    /// A number cell or text holding a number; false with an error when the cell holds something
    /// else. A blank cell gives true and null.
    /// </summary>
    public static bool TryDecimal(IXLRow row, Dictionary<string, int> columns, string header, List<string> errors, out decimal? value)
    {
        value = null;
        if (!columns.TryGetValue(Key(header), out var column))
            return true;
        var cell = row.Cell(column);
        if (cell.Value.IsNumber)
        {
            value = (decimal)cell.Value.GetNumber();
            return true;
        }
        var text = cell.GetFormattedString().Trim();
        if (text.Length == 0)
            return true;
        if (decimal.TryParse(text.TrimStart('$'), NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed))
        {
            value = parsed;
            return true;
        }
        errors.Add($"{header} '{text}' is not a number");
        return false;
    }

    public static bool IsBlank(IXLRow row) => row.CellsUsed().All(c => c.GetFormattedString().Trim().Length == 0);
}

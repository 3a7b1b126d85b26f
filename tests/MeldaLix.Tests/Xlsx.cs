/*
 * Writes data rows into an xlsx template and reads its header row with ClosedXML, working only on
 * the first worksheet.
 */
using ClosedXML.Excel;

namespace MeldaLix.Tests;

/// <summary>
/// Fills a downloaded template: its header row stays, the given rows follow it.
/// </summary>
public static class Xlsx
{
    public static string Fill(byte[] template, params object?[][] rows)
    {
        using var workbook = new XLWorkbook(new MemoryStream(template));
        var sheet = workbook.Worksheets.First();
        // ClosedXML cells are 1-based and row 1 holds the headers. rows[r][c] therefore goes to
        // row r + 2, column c + 1; for example, rows[0][2] lands in C2.
        for (var r = 0; r < rows.Length; r++)
            for (var c = 0; c < rows[r].Length; c++)
                sheet.Cell(r + 2, c + 1).Value = XLCellValue.FromObject(rows[r][c]);

        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        // Base64, so that the workbook fits into a JSON request body.
        return Convert.ToBase64String(stream.ToArray());
    }

    public static List<string> Headers(byte[] file)
    {
        using var workbook = new XLWorkbook(new MemoryStream(file));
        // CellsUsed skips empty cells, so blank header cells are left out of the list.
        return workbook.Worksheets.First().Row(1).CellsUsed().Select(c => c.GetString()).ToList();
    }
}

/*
 * Validates an uploaded intake workbook and builds the blank template. Validation first rejects
 * the file by extension or when it cannot be opened. It then maps row 1 headers of the first sheet
 * to column numbers and reports required template columns that are missing. Every non-blank row
 * below is checked, but only in the columns that were found. The first Client Entity Name seen is
 * returned alongside the counts. Both operations run synchronously and hand back completed tasks.
 */
using System.Globalization;
using ClosedXML.Excel;
using MeldaLix.Application.Common.Interfaces;
using static MeldaLix.Infrastructure.ArAnalysis.ArIntakeColumns;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Checks an intake workbook: its first sheet must carry every required column of
/// <see cref="ArIntakeColumns"/> in row 1, and each filled row below must have the required values
/// and dates and amounts that read as such. Row indexes in errors are the sheet's row numbers.
/// </summary>
public class ArIntakeValidationService : IArIntakeValidationService
{
    /// <summary>
    /// This content type is returned with the template download.
    /// </summary>
    public const string XlsxContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    /// <summary>
    /// Text dates must match one of these patterns exactly under the invariant culture: "1/5/2025"
    /// and "2025-01-05" pass, "5 Jan 2025" fails. A cell stored as a real date passes regardless.
    /// </summary>
    internal static readonly string[] DateFormats = ["M/d/yyyy", "MM/dd/yyyy", "M/d/yy", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss"];

    public Task<ArIntakeValidationResult> ValidateAsync(Stream intakeStream, string fileName, CancellationToken cancellationToken = default)
    {
        // Only the file name is checked here, case-insensitively, so ".XLSX" passes before any
        // bytes are read.
        if (!string.Equals(Path.GetExtension(fileName), ".xlsx", StringComparison.OrdinalIgnoreCase))
            return Task.FromResult(FileError("The intake file must be an .xlsx workbook."));

        XLWorkbook workbook;
        try
        {
            workbook = new XLWorkbook(intakeStream);
        }
        catch (Exception)
        {
            // Any failure to open becomes a single file-level error instead of an exception.
            return Task.FromResult(FileError("The intake file could not be read as an Excel workbook."));
        }

        // The workbook is disposed on every return path below.
        using (workbook)
        {
            var sheet = workbook.Worksheets.First();
            var lastColumn = sheet.LastColumnUsed()?.ColumnNumber() ?? 0;
            var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 0;
            // Zero means no used cell at all. A sheet holding only a header row gets past this
            // check and fails later as having no claim rows.
            if (lastColumn == 0)
                return Task.FromResult(FileError("The intake file is empty."));

            var headerIndex = new Dictionary<string, int>();
            for (var c = 1; c <= lastColumn; c++)
            {
                var header = Normalize(sheet.Cell(1, c).GetFormattedString());
                if (header.Length > 0)
                    headerIndex.TryAdd(header, c);
            }

            var columnErrors = new List<ArValidationError>();
            var found = new List<(string Header, ValueKind Kind, int Column)>();
            foreach (var (header, required, kind) in All)
            {
                // A missing optional column is neither an error nor in found, so its cells are
                // never checked.
                if (headerIndex.TryGetValue(Normalize(header), out var column))
                    found.Add((header, kind, column));
                else if (required)
                    columnErrors.Add(new ArValidationError(null, header, $"Required column '{header}' is missing."));
            }

            var rowErrors = new List<ArValidationError>();
            var totalRows = 0;
            var rowsValid = 0;
            string? clientEntityName = null;
            for (var r = 2; r <= lastRow; r++)
            {
                // Blankness is judged across every used column, including ones outside the
                // template. A blank row adds nothing to totalRows or the errors.
                if (Enumerable.Range(1, lastColumn).All(c => string.IsNullOrWhiteSpace(sheet.Cell(r, c).GetFormattedString())))
                    continue;

                totalRows++;
                // Snapshotting the error count lets a row count as valid only if it added no
                // error.
                var errorsBefore = rowErrors.Count;
                foreach (var (header, kind, column) in found)
                {
                    var cell = sheet.Cell(r, column);
                    var text = cell.GetFormattedString().Trim();
                    // A blank cell is an error only in the four ValueRequired columns. Otherwise
                    // it is skipped, so a blank optional cell never fails its type check.
                    if (text.Length == 0)
                    {
                        if (ValueRequired.Contains(header))
                            rowErrors.Add(new ArValidationError(r, header, $"{header} is required."));
                        continue;
                    }

                    if (header == ClientEntityName)
                        clientEntityName ??= text;

                    // A typed cell passes on its native type; text must parse. "$1,250.00" loses
                    // the "$" and parses as currency with thousands separators.
                    var message = kind switch
                    {
                        ValueKind.Date when !IsDate(cell.Value, text) => $"{header} must be a date (MM/DD/YYYY).",
                        ValueKind.Amount when !IsNumber(cell.Value, text.Replace("$", string.Empty), NumberStyles.Currency) => $"{header} must be an amount.",
                        ValueKind.Number when !IsNumber(cell.Value, text, NumberStyles.Number) => $"{header} must be a number.",
                        _ => null
                    };
                    if (message != null)
                        rowErrors.Add(new ArValidationError(r, header, message, text));
                }

                if (rowErrors.Count == errorsBefore)
                    rowsValid++;
            }

            if (totalRows == 0)
                rowErrors.Add(new ArValidationError(null, null, "The intake file has no claim rows."));

            // The file is valid only when both error lists are empty. The column count reports the
            // template columns found, optional ones included.
            return Task.FromResult(new ArIntakeValidationResult(
                columnErrors.Count == 0 && rowErrors.Count == 0,
                totalRows,
                found.Count,
                columnErrors,
                rowsValid,
                rowErrors,
                ClientEntityName: clientEntityName));
        }
    }

    public Task<ArIntakeTemplateResponse> GetIntakeTemplateAsync(CancellationToken cancellationToken = default)
    {
        using var workbook = new XLWorkbook();
        // Headers are written bold in All order, one column for each entry.
        var sheet = workbook.Worksheets.Add("AR Intake");
        for (var c = 0; c < All.Count; c++)
        {
            sheet.Cell(1, c + 1).Value = All[c].Header;
            sheet.Cell(1, c + 1).Style.Font.Bold = true;
        }

        // One sample claim line, to be overwritten.
        object[] sample =
        [
            "CLM-0001", "Sample Clinic", "Sample Billing Group", "Jane Doe MD", "John Smith", new DateTime(1980, 1, 15),
            new DateTime(2025, 1, 10), "Sample Payer", "Sample PPO", "", "", "Sample Payer", "Sample PPO", "PLN-01",
            150.00m, 90.00m, "Main Office", "11", "TX", "Austin", "78701", "99213", "25", 1
        ];
        // The sample fills the first 24 columns, which are the required ones; the optional columns
        // stay blank.
        for (var c = 0; c < sample.Length; c++)
        {
            var cell = sheet.Cell(2, c + 1);
            // FromObject keeps dates and numbers typed, so the sample passes the validator's
            // native date and number checks. The date cells are also formatted to display as
            // month/day/year.
            cell.Value = XLCellValue.FromObject(sample[c]);
            if (sample[c] is DateTime)
                cell.Style.DateFormat.Format = "mm/dd/yyyy";
        }
        // Column widths are fitted to the header and sample text.
        sheet.Columns().AdjustToContents();

        using var content = new MemoryStream();
        // The workbook is saved into memory, and its bytes are the download content.
        workbook.SaveAs(content);
        return Task.FromResult(new ArIntakeTemplateResponse(content.ToArray(), "ARIntakeTemplate.xlsx", XlsxContentType));
    }

    private static ArIntakeValidationResult FileError(string message)
        => new(false, 0, 0, [new ArValidationError(null, null, message)], 0, []);

    private static bool IsDate(XLCellValue value, string text)
        => value.IsDateTime
           || DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    private static bool IsNumber(XLCellValue value, string text, NumberStyles styles)
        => value.IsNumber || decimal.TryParse(text, styles, CultureInfo.InvariantCulture, out _);
}

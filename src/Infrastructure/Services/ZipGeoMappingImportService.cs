/*
 * Validates each data row of an uploaded ZIP geography sheet and upserts it into one category's
 * mappings. The three templates share one column list and differ only in sheet name. ImportAsync
 * checks the extension, opens the workbook, maps the headers of the first used row and requires
 * six columns. It keys the category's existing mappings by ZIP, year and quarter, gathers each
 * row's errors in small readers that add to a shared list, and saves all accepted rows in one
 * call.
 */
using ClosedXML.Excel;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Services;

/// <summary>
/// Imports ZIP to geography mappings of one fee schedule category from the first sheet of an
/// .xlsx file. Rows that break a rule are reported by row number and skipped; the others are
/// saved. A row for a ZIP, year and quarter the category already maps updates that mapping.
/// </summary>
public class ZipGeoMappingImportService : IZipGeoMappingImportService
{
    private const string MappingName = "Mapping Name";
    private const string State = "State";
    private const string Zip = "ZIP";
    private const string MappingType = "Mapping Type";
    private const string Source = "Source";
    private const string GeoCode = "Geo Code";
    private const string GeoName = "Geo Name";
    private const string Year = "Year";
    private const string Quarter = "Quarter";
    private const string Active = "Active";

    private static readonly string[] Columns =
        [MappingName, State, Zip, MappingType, Source, GeoCode, GeoName, Year, Quarter, Active];

    private readonly IApplicationDbContext _context;

    public ZipGeoMappingImportService(IApplicationDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// ZIP and Geo Code get text format so Excel keeps leading zeros and codes as typed.
    /// </summary>
    public byte[] GetMedicareZipGeoTemplate() => ExcelSheet.Template("Medicare ZIP Geography", Columns, Zip, GeoCode);

    public byte[] GetMVAZipGeoTemplate() => ExcelSheet.Template("MVA ZIP Geography", Columns, Zip, GeoCode);

    public byte[] GetWCZipGeoTemplate() => ExcelSheet.Template("WC ZIP Geography", Columns, Zip, GeoCode);

    public async Task<ZipGeoMappingImportResult> ImportAsync(
        ZipGeoFsCategory fsCategory, Stream fileStream, string fileName, CancellationToken cancellationToken = default)
    {
        if (!ExcelSheet.IsXlsx(fileName))
            return new ZipGeoMappingImportResult(false, 0, ["Only .xlsx files can be imported."]);

        using var workbook = ExcelSheet.Open(fileStream);
        var sheet = workbook?.Worksheets.FirstOrDefault();
        if (sheet == null)
            return new ZipGeoMappingImportResult(false, 0, ["The file is not a readable .xlsx workbook."]);

        var headerRow = sheet.FirstRowUsed();
        var columns = headerRow == null ? new Dictionary<string, int>() : ExcelSheet.Headers(headerRow);
        // Geo Code, Geo Name, Quarter and Active may be missing as columns; their readers then
        // give null, or true for Active.
        var missing = new[] { MappingName, State, Zip, MappingType, Source, Year }
            .Where(h => !columns.ContainsKey(ExcelSheet.Key(h))).ToList();
        if (missing.Count > 0)
            return new ZipGeoMappingImportResult(false, 0, [$"Missing column(s): {string.Join(", ", missing)}."]);

        // The key compares ZIP exactly, without case folding, and a null quarter is part of it. A
        // yearly row and a quarterly row for the same ZIP are therefore separate mappings.
        var mappings = (await _context.ZipGeoMappings
                .Where(z => z.FsCategory == fsCategory)
                .ToListAsync(cancellationToken))
            .GroupBy(z => (z.Zip, z.Year, z.Quarter))
            .ToDictionary(g => g.Key, g => g.First());

        var errors = new List<string>();
        var imported = 0;
        foreach (var row in sheet.RowsUsed().Where(r => r.RowNumber() > headerRow!.RowNumber()))
        {
            if (ExcelSheet.IsBlank(row))
                continue;

            var rowErrors = new List<string>();
            var name = Required(row, columns, MappingName, 200, rowErrors);
            var state = Required(row, columns, State, 2, rowErrors);
            // A numeric ZIP cell is padded to five digits, so 2134 reads as '02134'.
            var zip = ExcelSheet.Zip(row, columns, Zip);
            if (zip == null)
                rowErrors.Add($"{Zip} is required");
            else if (zip.Length > 10)
                rowErrors.Add($"{Zip} must be 10 characters or fewer");
            var mappingType = ReadEnum<GeographyMappingType>(ExcelSheet.Text(row, columns, MappingType), MappingType, rowErrors);
            var source = ReadEnum<GeographyMappingSource>(ExcelSheet.Text(row, columns, Source), Source, rowErrors);
            var geoCode = Optional(row, columns, GeoCode, 50, rowErrors);
            var geoName = Optional(row, columns, GeoName, 200, rowErrors);
            // A blank Year gives null without an error from ReadInt, so presence is checked
            // separately. A non-numeric Year already has an error and non-null text, so it is not
            // reported twice.
            var year = ReadInt(row, columns, Year, 2000, 2100, rowErrors);
            if (ExcelSheet.Text(row, columns, Year) == null)
                rowErrors.Add($"{Year} is required");
            var quarter = ReadInt(row, columns, Quarter, 1, 4, rowErrors);
            var active = ReadActive(ExcelSheet.Text(row, columns, Active), rowErrors);

            if (rowErrors.Count > 0)
            {
                errors.Add($"Row {row.RowNumber()}: {string.Join("; ", rowErrors)}.");
                continue;
            }

            // year is non-null here because a blank or invalid year added an error and the row was
            // skipped; the same holds for the values dereferenced below.
            var key = (zip!, year!.Value, quarter);
            if (!mappings.TryGetValue(key, out var mapping))
            {
                mapping = new ZipGeoMapping { Id = Guid.NewGuid(), FsCategory = fsCategory, Zip = zip!, Year = year.Value, Quarter = quarter };
                _context.ZipGeoMappings.Add(mapping);
                // Registering the new mapping makes a later row with the same key update it
                // instead of adding a second one.
                mappings[key] = mapping;
            }

            mapping.MappingName = name!;
            mapping.State = state!;
            mapping.MappingType = mappingType!.Value;
            mapping.Source = source!.Value;
            // Unlike the fee schedule import, these fields are always written. A blank Geo Code or
            // Geo Name clears a stored value, and a missing Active column sets Active to true.
            mapping.GeoCode = geoCode;
            mapping.GeoName = geoName;
            mapping.Active = active;
            imported++;
        }

        await _context.SaveChangesAsync(cancellationToken);
        return new ZipGeoMappingImportResult(errors.Count == 0, imported, errors);
    }

    private static string? Required(IXLRow row, Dictionary<string, int> columns, string header, int maxLength, List<string> errors)
    {
        // Length is checked before presence, so an over-long value gets one error and a blank one
        // gets only the required error.
        var text = Optional(row, columns, header, maxLength, errors);
        if (text == null)
            errors.Add($"{header} is required");
        return text;
    }

    private static string? Optional(IXLRow row, Dictionary<string, int> columns, string header, int maxLength, List<string> errors)
    {
        var text = ExcelSheet.Text(row, columns, header);
        if (text is not null && text.Length > maxLength)
            errors.Add($"{header} must be {maxLength} characters or fewer");
        return text;
    }

    private static int? ReadInt(IXLRow row, Dictionary<string, int> columns, string header, int min, int max, List<string> errors)
    {
        if (!ExcelSheet.TryDecimal(row, columns, header, errors, out var value) || value == null)
            return null;
        // Example: 2024.5 fails as not whole and 1999 as below the range; both get the same
        // message and null.
        if (value != decimal.Truncate(value.Value) || value < min || value > max)
        {
            errors.Add($"{header} must be a whole number from {min} to {max}");
            return null;
        }
        return (int)value.Value;
    }

    /// <summary>A member by name (any case) or by number.</summary>
    private static TEnum? ReadEnum<TEnum>(string? text, string header, List<string> errors) where TEnum : struct, Enum
    {
        if (text == null)
        {
            errors.Add($"{header} is required");
            return null;
        }
        // Enum.TryParse also accepts numeric text, and IsDefined rejects numbers that are not
        // members, so '1' passes only when a member has that value.
        if (Enum.TryParse<TEnum>(text, true, out var value) && Enum.IsDefined(value))
            return value;
        errors.Add($"{header} '{text}' is not one of {string.Join(", ", Enum.GetNames<TEnum>())}");
        return null;
    }

    /// <summary>Blank means active.</summary>
    private static bool ReadActive(string? text, List<string> errors)
    {
        switch (text?.ToLowerInvariant())
        {
            case null or "true" or "yes" or "y" or "1":
                return true;
            case "false" or "no" or "n" or "0":
                return false;
            default:
                errors.Add($"{Active} '{text}' must be Yes or No");
                // The true returned for an invalid value is never applied, because the added error
                // makes the caller skip the row.
                return true;
        }
    }
}

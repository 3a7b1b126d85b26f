/*
 * Tests the ZIP geo mapping endpoints: create, read, update, list filters, lookups, delete,
 * template download, xlsx import and validation refusals. The import test downloads a category
 * template, checks its headers, fills rows with Xlsx.Fill and posts the workbook as base64. It
 * then checks the result counts and errors and reads stored rows back through ListAsync.
 */
using System.Net;
using System.Text.Json;

namespace MeldaLix.Tests;

[Collection(ApiCollection.Name)]
public class ZipGeoMappingTests
{
    private readonly ApiFactory _api;

    public ZipGeoMappingTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Returns only the "items" array of the paged list result.
    /// </summary>
    private async Task<JsonElement> ListAsync(object query) =>
        (await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetZipGeoMappingsQuery", query))).GetProperty("items");

    [Fact]
    public async Task Mapping_is_created_fetched_updated_listed_and_deleted()
    {
        // The padded mappingName and the blank geoCode show, in the read-back, that names are
        // trimmed and blank codes are stored as null. No active flag is sent, and the mapping
        // comes back active.
        var id = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateZipGeoMappingCommand", new
        {
            mappingName = " NY MVA Regions ", fsCategory = "Mva", state = "NY", zip = "11201", mappingType = "Region",
            source = "State", geoCode = " ", geoName = "Region IV", year = 2025
        }));

        var got = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetZipGeoMappingByIdQuery", new { id }));
        Assert.Equal("NY MVA Regions", got.GetProperty("mappingName").GetString());
        Assert.Equal(JsonValueKind.Null, got.GetProperty("geoCode").ValueKind);
        Assert.True(got.GetProperty("active").GetBoolean());

        // Changes category, source, year and quarter, and sets the mapping inactive.
        var update = await _api.PostAsync("UpdateZipGeoMappingCommand", new
        {
            id, mappingName = "NY WC Regions", fsCategory = "Wc", state = "NY", zip = "11201", mappingType = "Region",
            source = "Manual", geoCode = "IV", geoName = "Region IV", year = 2026, quarter = 2, active = false
        });
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());

        // The filters combine: category Wc, inactive rows only, and "IV" searched in the geo
        // field. Exactly this updated row must match.
        var row = Assert.Single((await ListAsync(new { fsCategory = "Wc", active = false, search = "IV", searchField = "geo" })).EnumerateArray());
        Assert.Equal(2026, row.GetProperty("year").GetInt32());
        Assert.Equal("Manual", row.GetProperty("source").GetString());

        var lookups = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetZipGeoMappingLookupsQuery"));
        Assert.Contains(2026, lookups.GetProperty("years").EnumerateArray().Select(y => y.GetInt32()));
        // The lookups list three fs categories and include the updated year.
        Assert.Equal(3, lookups.GetProperty("fsCategories").GetArrayLength());

        // After a delete, both reading the mapping and deleting it again answer NotFound.
        Assert.True((await _api.PostAsync("DeleteZipGeoMappingCommand", new { id })).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetZipGeoMappingByIdQuery", new { id })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DeleteZipGeoMappingCommand", new { id })).StatusCode);
    }

    [Fact]
    public async Task Filled_template_imports_the_good_row_and_reports_the_bad_one()
    {
        var template = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetZipGeoMappingTemplateQuery", new { fsCategory = "Medicare" }));
        // The template file name depends on the requested category.
        Assert.Equal("MedicareZIPGeographyMapTemplate.xlsx", template.GetProperty("fileName").GetString());
        var bytes = template.GetProperty("content").GetBytesFromBase64();
        Assert.Equal(["Mapping Name", "State", "ZIP", "Mapping Type", "Source", "Geo Code", "Geo Name", "Year", "Quarter", "Active"], Xlsx.Headers(bytes));

        // The ZIP typed as a number gets its leading zero back.
        var file = Xlsx.Fill(bytes,
            ["CMS ZIP to Locality", "MA", 2115, "locality", "Cms", "01", "Metro Boston", 2025, null, "No"],
            ["CMS ZIP to Locality", "MA", "02116", "Parish", "Cms", "01", "Metro Boston", 1999, 5, null]);
        // The first data row sits in sheet row 2, so the bad second row is reported as "Row 3",
        // with its three faults joined into one message. In the good row, 2115 becomes "02115",
        // "locality" becomes "Locality" and "No" makes it inactive. success is false even though
        // one row was imported.
        var result = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("ImportZipGeoMappingsCommand",
            new { fsCategory = "Medicare", fileName = "zips.xlsx", fileStream = file }));

        Assert.False(result.GetProperty("success").GetBoolean());
        Assert.Equal(1, result.GetProperty("rowsImported").GetInt32());
        Assert.Equal("Row 3: Mapping Type 'Parish' is not one of Locality, Region; Year must be a whole number from 2000 to 2100; Quarter must be a whole number from 1 to 4.",
            Assert.Single(result.GetProperty("errors").EnumerateArray()).GetString());

        // Only the imported row matches the "021" filter, because the bad row was not stored.
        var row = Assert.Single((await ListAsync(new { fsCategory = "Medicare", filterStateZip = "021" })).EnumerateArray());
        Assert.Equal("02115", row.GetProperty("zip").GetString());
        Assert.Equal("Locality", row.GetProperty("mappingType").GetString());
        Assert.False(row.GetProperty("active").GetBoolean());

        // The same ZIP, year and quarter again updates the mapping rather than adding a second one.
        var again = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("ImportZipGeoMappingsCommand", new
        {
            fsCategory = "Medicare", fileName = "zips.xlsx",
            fileStream = Xlsx.Fill(bytes, ["CMS ZIP to Locality", "MA", "02115", "Locality", "Cms", "99", "Rest of MA", 2025])
        }));
        Assert.True(again.GetProperty("success").GetBoolean());
        row = Assert.Single((await ListAsync(new { fsCategory = "Medicare", filterStateZip = "021" })).EnumerateArray());
        Assert.Equal("99", row.GetProperty("geoCode").GetString());
        // The re-imported row leaves the Active column blank, and the mapping comes back active.
        Assert.True(row.GetProperty("active").GetBoolean());
    }

    [Fact]
    public async Task Invalid_mappings_are_refused_and_missing_ones_answer_404()
    {
        // Each body breaks rules: an empty name; then a numeric category, a three-letter state, an
        // eleven-digit ZIP and year 1999; then an empty id.
        var refused = new (string Name, object Body)[]
        {
            ("CreateZipGeoMappingCommand", new { mappingName = "", fsCategory = "Mva", state = "NY", zip = "11201", mappingType = "Region", source = "State", year = 2025 }),
            ("CreateZipGeoMappingCommand", new { mappingName = "x", fsCategory = 7, state = "NYC", zip = "12345678901", mappingType = "Region", source = "State", year = 1999 }),
            ("UpdateZipGeoMappingCommand", new { id = Guid.Empty, mappingName = "x", fsCategory = "Mva", state = "NY", zip = "11201", mappingType = "Region", source = "State", year = 2025 }),
        };
        foreach (var (name, body) in refused)
            Assert.True(HttpStatusCode.BadRequest == (await _api.PostAsync(name, body)).StatusCode, name);

        // A well-formed update for an id that does not exist answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("UpdateZipGeoMappingCommand",
            new { id = Guid.NewGuid(), mappingName = "x", fsCategory = "Mva", state = "NY", zip = "11201", mappingType = "Region", source = "State", year = 2025 })).StatusCode);

        // A file name without the .xlsx extension is refused with a single error in the result
        // body.
        var wrongFile = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("ImportZipGeoMappingsCommand",
            new { fsCategory = "Wc", fileName = "zips.csv", fileStream = Convert.ToBase64String("ZIP"u8.ToArray()) }));
        Assert.Equal("Only .xlsx files can be imported.", Assert.Single(wrongFile.GetProperty("errors").EnumerateArray()).GetString());
    }
}

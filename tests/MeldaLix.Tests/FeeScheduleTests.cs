/*
 * Drives the fee schedule and fee schedule line commands and queries through the shared API host,
 * posting without a signed-in client argument. The tests check stored and normalized values, list
 * filters and category counts, imports from generated Excel templates, and status codes for
 * invalid and missing records. Schedule builds a full request body, CreateAsync posts it and
 * returns the new id, and LinesAsync reads one schedule's line items with an optional search. No
 * organization is created here, so each test uses its own schedule codes, and the paging test uses
 * a Guid prefix to keep its rows apart.
 */
using System.Net;
using System.Text.Json;

namespace MeldaLix.Tests;

/// <summary>
/// Shares the ApiFactory fixture, and thus the database, with the other classes in the collection.
/// </summary>
[Collection(ApiCollection.Name)]
public class FeeScheduleTests
{
    private readonly ApiFactory _api;

    public FeeScheduleTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Years arrive duplicated and unordered, quarters unordered and the source padded, so reads
    /// can show the normalization. A null adopt gives the Standard model; otherwise the model is
    /// Adopt and the schedule code to adopt is sent as adoptFeeScheduleId.
    /// </summary>
    private static object Schedule(string code, object? id = null, string? adopt = null, string category = "PFS") => new
    {
        id, scheduleCode = code, category, state = "NY", geoType = "State", billingType = "NonFacility",
        years = new[] { 2025, 2024, 2025 }, quarters = new[] { 2, 1 }, calculationModel = adopt == null ? "Standard" : "Adopt",
        adoptFeeScheduleId = adopt, multiplierPct = 1.5m, status = "Active", source = "  CMS  "
    };

    /// <summary>
    /// Creates a schedule with the default body and returns the id read from the response.
    /// </summary>
    private async Task<Guid> CreateAsync(string code, string? adopt = null) =>
        await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateFeeScheduleCommand", Schedule(code, adopt: adopt)));

    /// <summary>
    /// Returns only the "items" array of the line list, filtered by search when one is given.
    /// </summary>
    private async Task<JsonElement> LinesAsync(Guid feeScheduleId, string? search = null) =>
        (await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeScheduleLinesQuery", new { feeScheduleId, search }))).GetProperty("items");

    [Fact]
    public async Task Schedules_sorted_by_a_shared_value_are_paged_without_repeats()
    {
        // "TIE-" plus eight hex digits from a new Guid, so the filter below matches only this
        // run's 30 schedules.
        var prefix = $"TIE-{Guid.NewGuid():N}"[..12];
        for (var i = 0; i < 30; i++)
            await CreateAsync($"{prefix}-{i}");

        // Every schedule is Active, so sorting by status ties all rows. Six pages of 5 must still
        // yield 30 distinct ids.
        var seen = await _api.PageIdsAsync("GetFeeSchedulesQuery", page => new { filterScheduleCode = prefix, sortBy = "status", pageNumber = page, pageSize = 5 });
        Assert.Equal(30, seen.Distinct().Count());
    }

    [Fact]
    public async Task Schedule_is_created_counted_listed_updated_fetched_and_deleted()
    {
        // Counts are read before and after because earlier tests in the shared database already
        // created schedules.
        var before = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeScheduleCategoryCountsQuery"));
        var id = await CreateAsync(" FS-ROUND ");

        var after = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeScheduleCategoryCountsQuery"));
        // A PFS schedule adds one to the "medicare" count.
        Assert.Equal(before.GetProperty("medicare").GetInt32() + 1, after.GetProperty("medicare").GetInt32());

        // The padded code is found by its trimmed form, and year 2024 matches because it was one
        // of the requested years.
        var listed = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeSchedulesQuery", new { filterScheduleCode = "FS-ROUND", year = 2024 }));
        var row = Assert.Single(listed.GetProperty("items").EnumerateArray());
        Assert.Equal("FS-ROUND", row.GetProperty("scheduleCode").GetString());
        // [2025, 2024, 2025] is stored as [2024, 2025]: duplicates dropped and sorted.
        Assert.Equal("[2024,2025]", row.GetProperty("years").GetRawText());
        Assert.Equal("CMS", row.GetProperty("source").GetString());

        var lookups = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeScheduleLookupsQuery"));
        Assert.Contains("NY", lookups.GetProperty("states").EnumerateArray().Select(s => s.GetString()));
        Assert.Contains(2025, lookups.GetProperty("years").EnumerateArray().Select(y => y.GetInt32()));
        // The lookups include the state and year just used and exactly 7 categories.
        Assert.Equal(7, lookups.GetProperty("categories").GetArrayLength());

        // The empty state and the omitted source are read back below as null; the other fields are
        // all replaced.
        var update = await _api.PostAsync("UpdateFeeScheduleCommand", new
        {
            id, scheduleCode = "FS-ROUND-2", category = "OPPS", state = "", geoType = "Region", geoCode = "R1", billingType = "Facility",
            years = new[] { 2026 }, quarters = Array.Empty<int>(), calculationModel = "Multiply", multiplierPct = 2, status = "Inactive"
        });
        // The response body is passed as the failure message, so a refused update shows why.
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());

        var got = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeScheduleByIdQuery", new { id }));
        Assert.Equal("FS-ROUND-2", got.GetProperty("scheduleCode").GetString());
        Assert.Equal("OPPS", got.GetProperty("category").GetString());
        // OPPS is one of Medicare's payment systems, so the schedule still counts as Medicare.
        var counts = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeScheduleCategoryCountsQuery"));
        Assert.Equal((before.GetProperty("medicare").GetInt32() + 1, before.GetProperty("mva").GetInt32()),
            (counts.GetProperty("medicare").GetInt32(), counts.GetProperty("mva").GetInt32()));
        // An empty state is stored as null, and the source dropped from the update request is also
        // null.
        Assert.Equal(JsonValueKind.Null, got.GetProperty("state").ValueKind);
        Assert.Equal(JsonValueKind.Null, got.GetProperty("source").ValueKind);

        Assert.True((await _api.PostAsync("DeleteFeeScheduleCommand", new { id })).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetFeeScheduleByIdQuery", new { id })).StatusCode);
        // A second delete of the same schedule answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DeleteFeeScheduleCommand", new { id })).StatusCode);
    }

    [Fact]
    public async Task Lines_are_added_listed_updated_and_deleted()
    {
        var feeScheduleId = await CreateAsync("FS-LINES");
        // A blank zip, padded CPT code and empty modifier are sent to show trimming and
        // empty-to-null handling.
        var lineId = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateFeeScheduleLineCommand",
            new { feeScheduleId, zip = " ", cptHcpcs = " 99213 ", modifier = "", feeAmount = 120.5m, rv = 1.2m, pctcIndicator = "PhysicianService", fee80th = 150m }));

        // The partial code "9921" matches the line, so the search matches part of a code.
        var line = Assert.Single((await LinesAsync(feeScheduleId, "9921")).EnumerateArray());
        Assert.Equal("99213", line.GetProperty("cptHcpcs").GetString());
        Assert.Equal(JsonValueKind.Null, line.GetProperty("modifier").ValueKind);
        Assert.Equal(150m, line.GetProperty("fee80th").GetDecimal());

        // pctcIndicator is sent as the number 2 and read back as the name
        // "ProfessionalComponentOnly"; fee80th is omitted.
        var update = await _api.PostAsync("UpdateFeeScheduleLineCommand",
            new { id = lineId, zip = "10001", cptHcpcs = "99213", modifier = "26", feeAmount = 99m, pctcIndicator = 2 });
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());
        line = Assert.Single((await LinesAsync(feeScheduleId, "26")).EnumerateArray());
        Assert.Equal(99m, line.GetProperty("feeAmount").GetDecimal());
        Assert.Equal("ProfessionalComponentOnly", line.GetProperty("pctcIndicator").GetString());
        // Leaving fee80th out of the update clears it, so the update replaces every field rather
        // than merging.
        Assert.Equal(JsonValueKind.Null, line.GetProperty("fee80th").ValueKind);

        Assert.True((await _api.PostAsync("DeleteFeeScheduleLineCommand", new { id = lineId })).IsSuccessStatusCode);
        Assert.Equal(0, (await LinesAsync(feeScheduleId)).GetArrayLength());
        // Deleting a line twice: the second attempt answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DeleteFeeScheduleLineCommand", new { id = lineId })).StatusCode);
    }

    [Fact]
    public async Task Filled_template_imports_the_good_row_and_reports_the_bad_one()
    {
        var feeScheduleId = await CreateAsync("FS-IMPORT");
        // The UCR template comes back as a file name and base64 content whose header row is
        // checked next.
        var template = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeScheduleLinesTemplateQuery", new { templateType = "UCR" }));
        Assert.Equal("UCRFeeScheduleTemplate.xlsx", template.GetProperty("fileName").GetString());
        var bytes = template.GetProperty("content").GetBytesFromBase64();
        Assert.Equal(["ZIP", "CPT/HCPCS", "Modifier", "Fee Amount", "Fee 50th", "Fee 60th", "Fee 70th", "Fee 75th", "Fee 80th", "Fee 85th", "Fee 90th", "Fee 95th"], Xlsx.Headers(bytes));

        // The first row is valid with every percentile filled. The second row has a modifier
        // longer than 10 characters and "abc" as its fee, and the remaining cells are left empty.
        var file = Xlsx.Fill(bytes,
            ["10001", "99214", null, 180.25, 100, 110, 120, 130, 140, 150, 160, 170],
            ["10001", "99215", "TOOLONGMODIFIER", "abc"]);
        var result = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("ImportFeeScheduleLinesCommand",
            new { feeScheduleId, fileName = "ucr.xlsx", fileStream = file }));

        // One good row is imported while success is false, so a bad row does not stop the others.
        Assert.False(result.GetProperty("success").GetBoolean());
        Assert.Equal(1, result.GetProperty("rowsImported").GetInt32());
        // Both faults of the bad row are joined into one message. It is "Row 3" because the header
        // takes row 1 and the good row takes row 2.
        Assert.Equal("Row 3: Modifier must be 10 characters or fewer; Fee Amount 'abc' is not a number.",
            Assert.Single(result.GetProperty("errors").EnumerateArray()).GetString());
        var line = Assert.Single((await LinesAsync(feeScheduleId)).EnumerateArray());
        Assert.Equal("99214", line.GetProperty("cptHcpcs").GetString());
        Assert.Equal(180.25m, line.GetProperty("feeAmount").GetDecimal());
        Assert.Equal(170m, line.GetProperty("fee95th").GetDecimal());

        // The same row again updates the line rather than adding a second one.
        var again = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("ImportFeeScheduleLinesCommand",
            new { feeScheduleId, fileName = "ucr.xlsx", fileStream = Xlsx.Fill(bytes, ["10001", "99214", null, 190]) }));
        Assert.True(again.GetProperty("success").GetBoolean());
        Assert.Equal(190m, Assert.Single((await LinesAsync(feeScheduleId)).EnumerateArray()).GetProperty("feeAmount").GetDecimal());
    }

    [Fact]
    public async Task Imports_that_cannot_start_report_why()
    {
        var feeScheduleId = await CreateAsync("FS-NOIMPORT");
        var medicare = (await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeScheduleLinesTemplateQuery", new { templateType = "Medicare" })))
            .GetProperty("content").GetBytesFromBase64();
        // Each case stops the import before any row is read: an unknown schedule id with a valid
        // Medicare file, a .csv name, and an .xlsx name over plain CSV bytes.
        var cases = new (Guid Id, string Name, string File, string Error)[]
        {
            (Guid.NewGuid(), "a.xlsx", Xlsx.Fill(medicare, ["99213", null, 0, 1, 10]), "Fee schedule not found."),
            (feeScheduleId, "a.csv", Convert.ToBase64String("CPT,Fee"u8.ToArray()), "Only .xlsx files can be imported."),
            (feeScheduleId, "a.xlsx", Convert.ToBase64String("CPT,Fee"u8.ToArray()), "The file is not a readable .xlsx workbook."),
        };
        foreach (var (id, name, file, error) in cases)
        {
            // Each case must report zero rows and exactly the one expected error.
            var result = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("ImportFeeScheduleLinesCommand", new { feeScheduleId = id, fileName = name, fileStream = file }));
            Assert.Equal(0, result.GetProperty("rowsImported").GetInt32());
            Assert.Equal(error, Assert.Single(result.GetProperty("errors").EnumerateArray()).GetString());
        }
    }

    [Fact]
    public async Task Adopted_schedule_is_linked_by_code_and_cannot_be_deleted_while_adopted()
    {
        var source = await CreateAsync("FS-SOURCE");
        // The padded code is trimmed and matched to FS-SOURCE, while an unknown code is accepted
        // but leaves no link.
        var adopter = await CreateAsync("FS-ADOPTER", adopt: " FS-SOURCE ");
        var unknown = await CreateAsync("FS-UNKNOWN", adopt: "NO-SUCH-CODE");

        // adoptFeeScheduleId is read back as the adopted schedule's code, not its Guid.
        Assert.Equal("FS-SOURCE", (await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeScheduleByIdQuery", new { id = adopter }))).GetProperty("adoptFeeScheduleId").GetString());
        Assert.Equal(JsonValueKind.Null, (await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFeeScheduleByIdQuery", new { id = unknown }))).GetProperty("adoptFeeScheduleId").ValueKind);

        // The source cannot be deleted while another schedule adopts it, and the conflict message
        // reports how many do.
        var blocked = await _api.PostAsync("DeleteFeeScheduleCommand", new { id = source });
        Assert.Equal(HttpStatusCode.Conflict, blocked.StatusCode);
        Assert.Contains("1 other fee schedule(s) that adopt this one", await blocked.Content.ReadAsStringAsync());

        // Deleting the adopter first removes the block, so the source's delete then succeeds.
        Assert.True((await _api.PostAsync("DeleteFeeScheduleCommand", new { id = adopter })).IsSuccessStatusCode);
        Assert.True((await _api.PostAsync("DeleteFeeScheduleCommand", new { id = source })).IsSuccessStatusCode);
    }

    [Fact]
    public async Task Invalid_schedules_and_lines_are_refused_and_missing_ones_answer_404()
    {
        // Each body breaks a field rule and uses a random or empty id. Getting 400 rather than 404
        // shows validation runs before any lookup.
        var refused = new (string Name, object Body)[]
        {
            ("CreateFeeScheduleCommand", new { category = "PFS", geoType = "State", billingType = "Facility", calculationModel = "Standard", status = "Active", years = Array.Empty<int>() }),
            ("CreateFeeScheduleCommand", new { category = "PFS", geoType = "State", billingType = "Facility", calculationModel = "Standard", status = "Active", years = new[] { 2025 }, quarters = new[] { 5 } }),
            ("CreateFeeScheduleCommand", new { category = "PFS", geoType = "State", billingType = "Facility", calculationModel = "Standard", status = "Active", years = new[] { 2025 }, multiplierPct = 10.5m, state = "NYC" }),
            ("UpdateFeeScheduleCommand", new { id = Guid.NewGuid(), category = 9, geoType = "State", billingType = "Facility", calculationModel = "Standard", status = "Active", years = new[] { 1999 }, quarters = Array.Empty<int>() }),
            ("CreateFeeScheduleLineCommand", new { feeScheduleId = Guid.NewGuid(), cptHcpcs = "99213", feeAmount = -1m }),
            ("CreateFeeScheduleLineCommand", new { feeScheduleId = Guid.NewGuid(), cptHcpcs = "99213", feeAmount = 1m, pctcIndicator = 42 }),
            ("UpdateFeeScheduleLineCommand", new { id = Guid.NewGuid(), cptHcpcs = "", feeAmount = 1m }),
            ("DeleteFeeScheduleLineCommand", new { id = Guid.Empty }),
        };
        foreach (var (name, body) in refused)
            Assert.True(HttpStatusCode.BadRequest == (await _api.PostAsync(name, body)).StatusCode, name);

        // These bodies are valid but point at ids that do not exist, so each must answer 404.
        var missing = new (string Name, object Body)[]
        {
            ("CreateFeeScheduleLineCommand", new { feeScheduleId = Guid.NewGuid(), cptHcpcs = "99213", feeAmount = 1m }),
            ("UpdateFeeScheduleLineCommand", new { id = Guid.NewGuid(), cptHcpcs = "99213", feeAmount = 1m }),
            ("UpdateFeeScheduleCommand", Schedule("FS-MISSING", id: Guid.NewGuid())),
        };
        foreach (var (name, body) in missing)
            Assert.True(HttpStatusCode.NotFound == (await _api.PostAsync(name, body)).StatusCode, name);
    }
}

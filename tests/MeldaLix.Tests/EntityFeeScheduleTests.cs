/*
 * Tests entity fee schedules. A schedule is upserted with custom fee files that ClosedXML builds
 * in memory as Excel workbooks. The tests then read its lines back, list it and delete it. Further
 * checks cover bad rows, an unreadable file, a missing file or percent, an organization that does
 * not own the entity, and failIfExists. The EntityTests helpers give each test a client for an
 * organization user and create that organization's entities. Every request then goes through that
 * client.
 */
using System.Net;
using System.Text.Json;
using ClosedXML.Excel;

namespace MeldaLix.Tests;

[Collection(ApiCollection.Name)]
public class EntityFeeScheduleTests
{
    private readonly ApiFactory _api;

    public EntityFeeScheduleTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>A custom fee schedule workbook: a header row, then the given rows.</summary>
    private static byte[] Workbook(params object?[][] rows)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Fees");
        object?[][] all = [["CPT", "Modifier", "Relative Value", "Fee"], .. rows];
        for (var r = 0; r < all.Length; r++)
            for (var c = 0; c < all[r].Length; c++)
                sheet.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(all[r][c]);
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        // The saved bytes are sent as the file field of the upsert body.
        return stream.ToArray();
    }

    /// <summary>
    /// The same as the shared read, but posted through the given organization user's client.
    /// </summary>
    private async Task<JsonElement> ReadAsync(HttpClient client, string name, object body) =>
        await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync(name, body, client));

    [Fact]
    public async Task Fee_schedule_is_upserted_with_a_custom_file_read_back_listed_and_deleted()
    {
        var (client, organizationId) = await EntityTests.OrganizationUserAsync(_api);
        var entityId = await EntityTests.CreateEntityAsync(_api, client, organizationId, "Priced");
        // "Unpriced" gets no schedule, so it is the only entity expected in the available list
        // later.
        await EntityTests.CreateEntityAsync(_api, client, organizationId, "Unpriced");

        // Four rows: 99214 with a modifier, 99213 with its fee as text and no modifier, a blank
        // row, and 97110 with no relative value. Three lines come back, so the blank row is
        // skipped.
        var file = Workbook(["99214", "25", 2.1, 180], ["99213", null, 1.3, "125.50"], [], ["97110", "GP", null, 45]);
        var upsert = await _api.PostAsync("UpsertEntityFeeScheduleCommand", new
        {
            entityId, organizationId, billableCommercialInStrategy = "CustomFeeSchedule", billableCustomFile = file, billableCustomFileName = "fees.xlsx",
            expectedCommercialInStrategy = "MedicarePercent", expectedMedicarePercent = 120m
        }, client);
        Assert.True(upsert.IsSuccessStatusCode, await upsert.Content.ReadAsStringAsync());

        var lines = await ReadAsync(client, "GetEntityFeeScheduleCustomLinesQuery", new { entityId, kind = "Billable" });
        // The lines are expected in ascending CPT order, not file order, so 99213 is at index 1
        // and 99214 at index 2.
        Assert.Equal(["97110", "99213", "99214"], lines.EnumerateArray().Select(l => l.GetProperty("cpt").GetString()).ToArray());
        // The fee given as the text "125.50" is read as the number 125.50.
        Assert.Equal(125.50m, lines[1].GetProperty("fee").GetDecimal());
        Assert.Equal(2.1m, lines[2].GetProperty("relativeValue").GetDecimal());
        // The expected side uses Medicare percent, so it has no custom lines.
        Assert.Empty((await ReadAsync(client, "GetEntityFeeScheduleCustomLinesQuery", new { entityId, kind = "Expected" })).EnumerateArray());

        // The expected side switches to a custom file of its own; billable keeps its lines without a new upload.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("UpsertEntityFeeScheduleCommand", new
        {
            entityId, organizationId, billableCommercialInStrategy = "CustomFeeSchedule",
            expectedCommercialInStrategy = "CustomFeeSchedule", expectedCustomFile = Workbook(["99213", null, null, 90]), expectedCustomFileName = "expected.xlsx"
        }, client)).StatusCode);
        var got = await ReadAsync(client, "GetEntityFeeScheduleQuery", new { entityId });
        Assert.Equal("fees.xlsx", got.GetProperty("billableCustomFsFileName").GetString());
        // The billable count is still 3 after an upsert that sent no billable file, so the stored
        // lines were kept.
        Assert.Equal(3, got.GetProperty("billableCustomLineCount").GetInt32());
        Assert.Equal("expected.xlsx", got.GetProperty("expectedCustomFsFileName").GetString());
        Assert.Equal(1, got.GetProperty("expectedCustomLineCount").GetInt32());

        var list = await ReadAsync(client, "GetEntityFeeSchedulesQuery", new { });
        // Only the entity with a schedule appears in the schedule list.
        Assert.Equal("Priced", list.GetProperty("items").EnumerateArray().Single().GetProperty("entityName").GetString());
        Assert.Equal(["Unpriced"], (await ReadAsync(client, "GetAvailableEntitiesForFeeScheduleQuery", new { }))
            .EnumerateArray().Select(e => e.GetProperty("displayName").GetString()).ToArray());

        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("DeleteEntityFeeScheduleCommand", new { entityId }, client)).StatusCode);
        // After the delete the custom lines answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetEntityFeeScheduleCustomLinesQuery", new { entityId, kind = "Billable" }, client)).StatusCode);
        // The schedule query still answers after the delete, with a billable line count of 0.
        Assert.Equal(0, (await ReadAsync(client, "GetEntityFeeScheduleQuery", new { entityId })).GetProperty("billableCustomLineCount").GetInt32());
    }

    [Fact]
    public async Task Fee_schedule_rules_bad_rows_missing_sources_and_other_organizations()
    {
        var (client, organizationId) = await EntityTests.OrganizationUserAsync(_api);
        // Only the second organization's id is kept; its client is discarded.
        var (_, otherOrganizationId) = await EntityTests.OrganizationUserAsync(_api);
        var entityId = await EntityTests.CreateEntityAsync(_api, client, organizationId, "Rules");

        // Builds an upsert body with a valid Medicare percent by default. Each test varies only
        // the file, the percent, the organization or failIfExists.
        object Upsert(object? billableFile = null, decimal? expectedPercent = 100m, Guid? org = null, bool failIfExists = false) => new
        {
            entityId, organizationId = org ?? organizationId, failIfExists,
            billableCommercialInStrategy = "CustomFeeSchedule", billableCustomFile = billableFile, billableCustomFileName = "f.xlsx",
            expectedCommercialInStrategy = "MedicarePercent", expectedMedicarePercent = expectedPercent
        };

        // A bad row fails the whole upload and is named; nothing is saved.
        var bad = await _api.PostAsync("UpsertEntityFeeScheduleCommand", Upsert(Workbook(["99213", null, null, 100], [null, "25", "x", "abc"])), client);
        // Row 3 is the second data row, since the header is row 1. Its CPT, relative value and fee
        // are all reported, with the side named in front of the first message.
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        var errors = await bad.Content.ReadAsStringAsync();
        Assert.Contains("Billable custom fee schedule: Row 3: CPT is required.", errors);
        Assert.Contains("Row 3: Fee 'abc' is not a number.", errors);
        Assert.Contains("Row 3: Relative Value 'x' is not a number.", errors);
        // Three arbitrary bytes are not an Excel workbook, and the reply says so.
        Assert.Contains("not a readable Excel workbook",
            await (await _api.PostAsync("UpsertEntityFeeScheduleCommand", Upsert(new byte[] { 1, 2, 3 }), client)).Content.ReadAsStringAsync());
        // The failed uploads saved nothing, so there are still no billable lines.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetEntityFeeScheduleCustomLinesQuery", new { entityId, kind = "Billable" }, client)).StatusCode);

        // A custom strategy needs a file the first time; Medicare % needs its percent.
        Assert.Contains("A custom fee schedule file is required for Billable amounts.",
            await (await _api.PostAsync("UpsertEntityFeeScheduleCommand", Upsert(), client)).Content.ReadAsStringAsync());
        // The Medicare percent strategy with a null percent is refused even when the billable file
        // is valid.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("UpsertEntityFeeScheduleCommand", Upsert(Workbook(["99213", null, null, 1]), null), client)).StatusCode);

        // Posting for an organization that does not own the entity answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("UpsertEntityFeeScheduleCommand", Upsert(Workbook(["99213", null, null, 1]), org: otherOrganizationId), client)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("UpsertEntityFeeScheduleCommand", Upsert(Workbook(["99213", null, null, 1])), client)).StatusCode);
        // After the successful upsert above, failIfExists makes a further upsert answer 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("UpsertEntityFeeScheduleCommand", Upsert(failIfExists: true), client)).StatusCode);
    }
}

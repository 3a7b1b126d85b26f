/*
 * Drives analysis sessions through the API from intake to completion, one validation stage per
 * test. SessionAsync fills the server's intake template with claim rows, creates a session, fixes
 * the fee schedule mode and returns the organization id that seeding needs, so it runs before any
 * seeding. Each test starts the run and waits for it to stop at one stage. It then downloads that
 * stage's file, edits it through Workbook and uploads it or skips the stage, and checks step
 * statuses, excluded claim ids and stored maps. UpdateAsync and ReadSessionAsync reach the session
 * row directly to force or inspect its state.
 */
using System.Net;
using System.Text.Json;
using ClosedXML.Excel;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Tests;

/// <summary>
/// Runs sessions through the validation stages: each test sets up its own payers, plans,
/// providers and facilities (named after the test, in the admin's organization), trips one stage
/// and resolves it.
/// </summary>
[Collection(ApiCollection.Name)]
public class ArAnalysisPipelineTests
{
    /// <summary>
    /// Fixture shared by the whole test collection. PostAsync sends named commands and queries, and
    /// WithDbAsync works on the database the API reads, so rows seeded here are seen by the run.
    /// </summary>
    private readonly ApiFactory _api;

    public ArAnalysisPipelineTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Builds one intake row keyed by template header text; every key must name a header, or the
    /// columns lookup in SessionAsync throws. Only payer, plan, provider, location and patient can
    /// vary, so two rows with one id differ exactly where a test wants a conflict.
    /// </summary>
    private static Dictionary<string, object> Claim(string id, string payer, string plan, string provider = "Dr Known", string location = "Office",
        string patient = "Pat Doe") => new()
    {
        ["Client Claim ID"] = id,
        ["Client Entity Name"] = "Acme Medical Group",
        ["Rendering Provider Name"] = provider,
        ["Patient Name"] = patient,
        ["Date of Service"] = "01/10/2025",
        ["Primary Payer Name"] = payer,
        ["Primary Plan Name"] = plan,
        ["Location Name"] = location,
        ["Billed Amount"] = 150.0,
        ["CPT/HCPCS"] = "99213",
        ["Units"] = 1
    };

    /// <summary>A session made from an intake of the given claims, with its organization.</summary>
    private async Task<(Guid SessionId, Guid OrganizationId)> SessionAsync(params Dictionary<string, object>[] claims)
    {
        // The workbook is opened from the server's own template, so the intake carries the headers
        // the server itself hands out.
        var template = (await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetArIntakeTemplateQuery"))).GetProperty("content").GetBytesFromBase64();
        using var workbook = new XLWorkbook(new MemoryStream(template));
        var sheet = workbook.Worksheet(1);
        // Row 2 holds a sample claim. The loop below writes only the columns each claim names, so
        // without clearing, sample values in the other columns would stay on the first claim.
        sheet.Row(2).Clear();
        // Maps header text to column number; ToDictionary throws if a header repeats.
        var columns = sheet.Row(1).CellsUsed().ToDictionary(c => c.GetString(), c => c.Address.ColumnNumber);
        // Claim r goes to row r + 2, below the header: the first claim (r = 0) lands in row 2, the
        // fifth in row 6.
        for (var r = 0; r < claims.Length; r++)
            foreach (var (header, value) in claims[r])
                sheet.Cell(r + 2, columns[header]).Value = XLCellValue.FromObject(value);
        using var content = new MemoryStream();
        workbook.SaveAs(content);

        var created = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("CreateArAnalysisSessionCommand", new
        {
            practiceName = "Pipeline Practice",
            sourceType = "FileIntake",
            intakeFileStream = Convert.ToBase64String(content.ToArray()),
            intakeFileName = "intake.xlsx"
        }));
        var sessionId = created.GetProperty("sessionId").GetGuid();
        // The fee schedule mode is chosen up front, so the value stage does not stop to ask for it.
        Assert.True((await _api.PostAsync("SetFsApplicationModeCommand", new { sessionId, mode = "EntityFs" })).IsSuccessStatusCode);
        // The organization comes from the stored session, so seeded payers and plans land in the
        // session's own organization.
        var organizationId = await _api.WithDbAsync(db => db.ARAnalysisSessions.Where(s => s.Id == sessionId).Select(s => s.OrganizationId).SingleAsync());
        return (sessionId, organizationId);
    }

    /// <summary>A payer with one plan of the given name; participations name the payer and plan.</summary>
    private Task<(Guid PayerId, Guid PlanId)> PayerAsync(Guid organizationId, string payer, string plan, bool providerParticipation = false)
    {
        // Adds the payer and its plan in one SaveChanges. The plan refers to the payer by id, and
        // both ids come back so tests can add more plans or participations under them.
        return _api.WithDbAsync(async db =>
        {
            var payerEntity = new Payer { Id = Guid.NewGuid(), OrganizationId = organizationId, PayerName = payer };
            // Only the provider participation test passes true here; every other test leaves the
            // flag off.
            var planEntity = new Plan { Id = Guid.NewGuid(), OrganizationId = organizationId, PayerId = payerEntity.Id, PlanName = plan, ProviderParticipationApplicable = providerParticipation };
            db.Payers.Add(payerEntity);
            db.Plans.Add(planEntity);
            await db.SaveChangesAsync();
            return (payerEntity.Id, planEntity.Id);
        });
    }

    /// <summary>
    /// Matches the step by exact name and parses its status text into the enum. Single throws if
    /// the name is missing or repeated, and Enum.Parse throws if the text names no member.
    /// </summary>
    private static ArValidationStepStatus Step(JsonElement status, string name)
        => Enum.Parse<ArValidationStepStatus>(status.GetProperty("steps").EnumerateArray()
            .Single(s => s.GetProperty("name").GetString() == name).GetProperty("status").GetString()!);

    /// <summary>
    /// Posts the download query and opens its base64 content, returning the first sheet. The
    /// workbook stays open so the sheet can be edited and saved again through Workbook.
    /// </summary>
    private async Task<IXLWorksheet> DownloadAsync(string query, Guid sessionId)
    {
        var file = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync(query, new { sessionId }));
        return new XLWorkbook(new MemoryStream(file.GetProperty("content").GetBytesFromBase64())).Worksheet(1);
    }

    /// <summary>The rows of a sheet below its header, as text by header.</summary>
    private static List<Dictionary<string, string>> Rows(IXLWorksheet sheet)
    {
        // Maps column number to header text. Each used row after the header becomes a map from
        // header to cell text, with empty cells as empty strings. Deleted rows leave no gaps
        // because only used rows are read.
        var headers = sheet.Row(1).CellsUsed().ToDictionary(c => c.Address.ColumnNumber, c => c.GetString());
        return sheet.RowsUsed().Skip(1).Select(r => headers.ToDictionary(h => h.Value, h => r.Cell(h.Key).GetString())).ToList();
    }

    /// <summary>
    /// Runs the edit, then saves the whole workbook that owns the sheet and returns it
    /// base64-encoded, the form the upload commands take.
    /// </summary>
    private static string Workbook(IXLWorksheet sheet, Action<IXLWorksheet> edit)
    {
        edit(sheet);
        using var content = new MemoryStream();
        sheet.Workbook.SaveAs(content);
        return Convert.ToBase64String(content.ToArray());
    }

    /// <summary>
    /// Loads the session as a tracked entity, hands it to the change and saves, returning the
    /// number of rows written. Tests use it to put a session straight into a status or field value.
    /// </summary>
    private Task<int> UpdateAsync(Guid sessionId, Action<ARAnalysisSession> change) => _api.WithDbAsync(async db =>
    {
        change(await db.ARAnalysisSessions.SingleAsync(s => s.Id == sessionId));
        return await db.SaveChangesAsync();
    });

    /// <summary>
    /// Takes an expression rather than a delegate, so the projection becomes part of the query and
    /// only that value is read.
    /// </summary>
    private Task<T> ReadSessionAsync<T>(Guid sessionId, System.Linq.Expressions.Expression<Func<ARAnalysisSession, T>> value)
        => _api.WithDbAsync(db => db.ARAnalysisSessions.Where(s => s.Id == sessionId).Select(value).SingleAsync());

    /// <summary>
    /// A null JSON column reads as an empty list, so a session with nothing excluded yields no ids.
    /// </summary>
    private Task<List<string>> ExcludedAsync(Guid sessionId)
        => _api.WithDbAsync(async db => JsonSerializer.Deserialize<List<string>>(
            (await db.ARAnalysisSessions.SingleAsync(s => s.Id == sessionId)).ExcludedClaimIdsJson ?? "[]")!);

    [Fact]
    public async Task Claim_with_conflicting_lines_pauses_an_uploaded_file_excludes_its_claims_and_a_skip_the_rest()
    {
        // I1's two lines differ only in patient name and I2's only in plan name, so both are
        // conflicts; I3 has one line and cannot conflict.
        var (sessionId, organizationId) = await SessionAsync(
            Claim("I1", "Integrity Mutual", "Gold"), Claim("I1", "Integrity Mutual", "Gold", patient: "Pat Roe"),
            Claim("I2", "Integrity Mutual", "Gold"), Claim("I2", "Integrity Mutual", "Silver"), Claim("I3", "Integrity Mutual", "Gold"));
        // Seeds the payer and the Gold plan, so that stage has these names to match.
        await PayerAsync(organizationId, "Integrity Mutual", "Gold");

        await _api.PostAsync("StartArAnalysisCommand", new { sessionId });
        var paused = await _api.WaitForSessionAsync(sessionId, "ConflictResolution", "Claim Integrity");
        Assert.Equal(ArValidationStepStatus.CompletedWithErrors, Step(paused, "Claim integrity (conflicts)"));
        var file = await DownloadAsync("DownloadClaimIntegrityConflictsFileQuery", sessionId);
        var rows = Rows(file);
        // Every line of each conflicting claim is listed, in intake order: two rows for I1, two
        // for I2, none for I3.
        Assert.Equal(["I1", "I1", "I2", "I2"], rows.Select(r => r["Client Claim ID"]));
        // Each row gives the column that differs; rows 0 and 2 are the first lines of I1 and I2.
        Assert.Equal("Patient Name differs between the claim's lines", rows[0]["Conflict Reason"]);
        Assert.Equal("Primary Plan Name differs between the claim's lines", rows[2]["Conflict Reason"]);

        // The uploaded file keeps only I1's lines: I1 is excluded and the run stops again on I2.
        var onlyI1 = Workbook(file, sheet => sheet.RowsUsed().Skip(1).Where(r => r.Cell(1).GetString() == "I2").ToList().ForEach(r => r.Delete()));
        Assert.True((await _api.PostAsync("UploadClaimIntegrityConflictsFileCommand", new { sessionId, fileStream = onlyI1, fileName = "conflicts.xlsx" })).IsSuccessStatusCode);
        await _api.WaitForSessionAsync(sessionId, "ConflictResolution", "Claim Integrity");
        // After the upload, the new file lists only I2's two lines.
        Assert.Equal(["I2", "I2"], Rows(await DownloadAsync("DownloadClaimIntegrityConflictsFileQuery", sessionId)).Select(r => r["Client Claim ID"]));

        Assert.True((await _api.PostAsync("SkipClaimIntegrityConflictsCommand", new { sessionId })).IsSuccessStatusCode);
        var done = await _api.WaitForSessionAsync(sessionId, "Completed");
        Assert.Equal(ArValidationStepStatus.Completed, Step(done, "Claim integrity (conflicts)"));
        // The upload excluded I1 and the skip excluded I2; Order removes any dependence on storage
        // order.
        Assert.Equal(["I1", "I2"], (await ExcludedAsync(sessionId)).Order());
        // Reads a step by position, so a change in the server's step order changes which step this
        // checks.
        Assert.Equal(1, done.GetProperty("steps")[3].GetProperty("count").GetInt32());
    }

    [Fact]
    public async Task Unknown_payer_pauses_the_run_with_its_claims_in_the_file_an_uploaded_payer_name_and_a_skip_exclude_them()
    {
        // P2 and P3 name the same unknown payer in different case, P4 names another unknown payer,
        // and only P1's payer is seeded.
        var (sessionId, organizationId) = await SessionAsync(Claim("P1", "Payer Stage Mutual", "Gold"),
            Claim("P2", "Nobody Knows Inc", "Gold"), Claim("P3", "nobody knows inc", "Gold"), Claim("P4", "Unheard Of LLC", "Gold"));
        await PayerAsync(organizationId, "Payer Stage Mutual", "Gold");
        // Skipping the payer stage before any run has stopped there is refused with 422.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await _api.PostAsync("SkipPayerNotFoundCommand", new { sessionId })).StatusCode);
        // Two source report files with the same small text payload are attached before the start;
        // the test only needs the upload to succeed.
        var report = Convert.ToBase64String("PM report"u8.ToArray());
        Assert.True((await _api.PostAsync("UploadPmSourceReportsCommand", new
        {
            sessionId,
            files = new[] { new { stream = report, fileName = "charges.xlsx" }, new { stream = report, fileName = "payments.xlsx" } }
        })).IsSuccessStatusCode);

        Assert.True((await _api.PostAsync("StartArAnalysisCommand", new { sessionId })).IsSuccessStatusCode);
        var paused = await _api.WaitForSessionAsync(sessionId, "EnrichmentPending", "Payer Validation");
        Assert.Equal(ArValidationStepStatus.CompletedWithErrors, Step(paused, "Payer Validation"));
        Assert.Equal("Payer Validation", paused.GetProperty("currentStepName").GetString());
        // Three claims are flagged but the count is 2, matching the two unknown payer names once
        // case is ignored.
        Assert.Equal(2, paused.GetProperty("steps")[2].GetProperty("count").GetInt32());
        var file = await DownloadAsync("DownloadPayerNotFoundFileQuery", sessionId);
        // The file keeps each claim's payer text as entered, so the two case variants appear as
        // separate rows.
        Assert.Equal([("Nobody Knows Inc", "P2"), ("nobody knows inc", "P3"), ("Unheard Of LLC", "P4")],
            Rows(file).Select(r => (r["Primary Payer Name"], r["Client Claim ID"])));

        // A row naming only a payer excludes every claim of that payer; P4 is left and stops the run again.
        var byPayer = Workbook(file, sheet =>
        {
            // Row 4 is P4's row, the third listed; deleting it keeps P4 out of the upload.
            sheet.Row(4).Delete();
            // Blanking the claim id cells of the P2 and P3 rows in column B leaves rows that name
            // only a payer.
            sheet.Range("B2:B3").Clear();
        });
        Assert.True((await _api.PostAsync("UploadPayerNotFoundFileCommand", new { sessionId, fileStream = byPayer, fileName = "payers.xlsx" })).IsSuccessStatusCode);
        paused = await _api.WaitForSessionAsync(sessionId, "EnrichmentPending", "Payer Validation");
        // The rerun stops again, and the message of the step at position 5 says unmatched payers
        // remain.
        Assert.Contains("still have unmatched payers", paused.GetProperty("steps")[5].GetProperty("message").GetString());
        Assert.Equal(["P4"], Rows(await DownloadAsync("DownloadPayerNotFoundFileQuery", sessionId)).Select(r => r["Client Claim ID"]));

        Assert.True((await _api.PostAsync("SkipPayerNotFoundCommand", new { sessionId })).IsSuccessStatusCode);
        var done = await _api.WaitForSessionAsync(sessionId, "Completed");
        var log = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetSessionLogQuery", new { sessionId }));
        // The log records the skip as a Skip event at the PayerValidation stage.
        Assert.Contains(log.GetProperty("events").EnumerateArray(),
            e => (e.GetProperty("eventType").GetString(), e.GetProperty("stage").GetString()) == ("Skip", "PayerValidation"));
        // The payer-only rows excluded P2 and P3, and the skip excluded P4.
        Assert.Equal(["P2", "P3", "P4"], (await ExcludedAsync(sessionId)).Order());
        // Stages other than the four validation stages end as Completed. The validation stages end
        // as Passed, including the payer stage that stopped twice.
        foreach (var step in new[] { "Validation results", "PM Source Reports", "Claim matching", "Claim integrity (conflicts)" })
            Assert.Equal(ArValidationStepStatus.Completed, Step(done, step));
        foreach (var step in new[] { "Payer Validation", "Plan Validation", "Provider Participation Validation", "Facility Participation Validation" })
            Assert.Equal(ArValidationStepStatus.Passed, Step(done, step));
        var summary = done.GetProperty("resolutionSummary");
        // Four claims, three excluded (P2, P3, P4), one left (P1).
        Assert.Equal((4, 3, 1), (summary.GetProperty("totalClaims").GetInt32(), summary.GetProperty("excludedClaims").GetInt32(), summary.GetProperty("remainingClaims").GetInt32()));
        // Once the session has completed, downloading the payer file is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("DownloadPayerNotFoundFileQuery", new { sessionId })).StatusCode);
    }

    [Fact]
    public async Task Unknown_plan_pauses_a_corrected_file_resumes_the_run_and_a_skip_excludes_what_is_left()
    {
        // Only Bronze is seeded under the payer, so L2, L3 and L4 carry unknown plans.
        var (sessionId, organizationId) = await SessionAsync(Claim("L1", "Plan Stage Health", "Bronze"),
            Claim("L2", "Plan Stage Health", "Gold"), Claim("L3", "Plan Stage Health", "Silver"), Claim("L4", "Plan Stage Health", "Platinum"));
        var (payerId, _) = await PayerAsync(organizationId, "Plan Stage Health", "Bronze");

        await _api.PostAsync("StartArAnalysisCommand", new { sessionId });
        await _api.WaitForSessionAsync(sessionId, "EnrichmentPending", "Plan Validation");
        var file = await DownloadAsync("DownloadPlanNotFoundFileQuery", sessionId);
        Assert.Equal([("Gold", "L2"), ("Silver", "L3"), ("Platinum", "L4")], Rows(file).Select(r => (r["Plan Name"], r["Client Claim ID"])));

        // The Gold plan is added to the plans and L3 is left in the file, to be excluded; L4 stops the run again.
        await _api.WithDbAsync(async db =>
        {
            // Gold is added straight to the database under the same payer, so L2 matches on the
            // next run.
            db.Plans.Add(new Plan { Id = Guid.NewGuid(), OrganizationId = organizationId, PayerId = payerId, PlanName = "Gold" });
            return await db.SaveChangesAsync();
        });
        // Column 4 holds the claim id in this file; every row but L3's is deleted, so the upload
        // names L3 alone.
        var corrected = Workbook(file, sheet => sheet.RowsUsed().Skip(1).Where(r => r.Cell(4).GetString() != "L3").ToList().ForEach(r => r.Delete()));
        Assert.True((await _api.PostAsync("UploadPlanNotFoundFileCommand", new { sessionId, fileStream = corrected, fileName = "plans.xlsx" })).IsSuccessStatusCode);
        await _api.WaitForSessionAsync(sessionId, "EnrichmentPending", "Plan Validation");
        // L2 now matches the added Gold plan and the upload excluded L3, leaving only L4.
        Assert.Equal(["L4"], Rows(await DownloadAsync("DownloadPlanNotFoundFileQuery", sessionId)).Select(r => r["Client Claim ID"]));

        Assert.True((await _api.PostAsync("SkipPlanNotFoundCommand", new { sessionId })).IsSuccessStatusCode);
        var done = await _api.WaitForSessionAsync(sessionId, "Completed");
        Assert.Equal(ArValidationStepStatus.Passed, Step(done, "Plan Validation"));
        // L2 is not excluded: it passed on the added plan, not through the file.
        Assert.Equal(["L3", "L4"], (await ExcludedAsync(sessionId)).Order());
    }

    [Fact]
    public async Task Provider_without_participation_pauses_filled_statuses_count_after_confirming_and_a_skip_marks_the_rest_out_of_network()
    {
        // R1's provider gets a participation below; R2's and R3's have none.
        var (sessionId, organizationId) = await SessionAsync(Claim("R1", "Provider Stage Care", "Gold", "Dr Known"),
            Claim("R2", "Provider Stage Care", "Gold", "Dr Newcomer"), Claim("R3", "Provider Stage Care", "Gold", "Dr Stranger"));
        var (payerId, planId) = await PayerAsync(organizationId, "Provider Stage Care", "Gold", providerParticipation: true);
        // The provider is created through the API with no entities, and its id is used for the
        // participation row.
        var providerId = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityProviderCommand", new
        {
            entityIds = Array.Empty<Guid>(), providerName = "Dr Known", npi = "1999999999", credential = "MD", primarySpecialty = "FamilyPractice"
        }));
        await _api.WithDbAsync(async db =>
        {
            // An active in-network participation for the seeded payer and plan, effective before
            // R1's 01/10/2025 service date, so R1 passes this stage.
            db.RenderingProviderPlanParticipations.Add(new RenderingProviderPlanParticipation
            {
                Id = Guid.NewGuid(), EntityProviderId = providerId, PayerId = payerId, PlanId = planId,
                ParticipationStatus = ParticipationStatus.InNetwork, EffectiveFrom = new DateTime(2024, 1, 1), IsActive = true
            });
            return await db.SaveChangesAsync();
        });

        await _api.PostAsync("StartArAnalysisCommand", new { sessionId });
        await _api.WaitForSessionAsync(sessionId, "EnrichmentPending", "Provider Participation Validation");
        var file = await DownloadAsync("DownloadProviderParticipationNotFoundFileQuery", sessionId);
        var rows = Rows(file);
        // Only the two providers without a participation are listed, R2's and then R3's.
        Assert.Equal(["Dr Newcomer", "Dr Stranger"], rows.Select(r => r["Rendering Provider Name"]));
        // The first row carries the payer, the plan and the single service date as its range. The
        // participation status is blank for the user to fill.
        Assert.Equal(("Provider Stage Care", "Gold", "01/10/2025", ""), (rows[0]["Primary Payer Name"], rows[0]["Plan Name"], rows[0]["DOS Range"], rows[0]["Participation Status"]));

        // Cell (2, 8) is the status cell of the first row, R2's provider; only it is filled, with
        // IN.
        var filled = Workbook(file, sheet => sheet.Cell(2, 8).Value = "IN");
        var preview = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("UploadProviderParticipationNotFoundFileCommand",
            new { sessionId, fileStream = filled, fileName = "participation.xlsx" }));
        // Two provider, payer and plan combinations: one filled IN, none OON, one left unfilled
        // (R3's).
        Assert.Equal((2, 1, 0, 1), (preview.GetProperty("totalCombos").GetInt32(), preview.GetProperty("inNetworkCount").GetInt32(),
            preview.GetProperty("outOfNetworkCount").GetInt32(), preview.GetProperty("unfilledCount").GetInt32()));

        // Confirming the stage resumes the run, which applies the filled status and stops again on
        // the unfilled one.
        Assert.True((await _api.PostAsync("ConfirmContinueStageCommand", new { sessionId, stage = "ProviderParticipationValidation" })).IsSuccessStatusCode);
        // Confirming acknowledges the stage; the run that stops there again takes the acknowledgment back.
        await _api.WaitForSessionAsync(sessionId, "EnrichmentPending", "Provider Participation Validation", s => !s.GetProperty("steps")[7].GetProperty("isAcknowledged").GetBoolean());
        // Only the unfilled provider is still listed.
        Assert.Equal(["Dr Stranger"], Rows(await DownloadAsync("DownloadProviderParticipationNotFoundFileQuery", sessionId)).Select(r => r["Rendering Provider Name"]));

        Assert.True((await _api.PostAsync("SkipProviderParticipationNotFoundCommand", new { sessionId })).IsSuccessStatusCode);
        var done = await _api.WaitForSessionAsync(sessionId, "Completed");
        Assert.Equal(ArValidationStepStatus.Passed, Step(done, "Provider Participation Validation"));
        // The skip excludes no claims here; it records the remaining provider as OON instead.
        Assert.Empty(await ExcludedAsync(sessionId));
        var map = await ReadSessionAsync(sessionId, s => s.ProviderParticipationStatusMapJson);
        // Map keys are provider, payer and plan in lower case, joined by '|'. R2's provider holds
        // the uploaded IN and R3's holds the OON the skip set.
        Assert.Equal(new Dictionary<string, string> { ["dr newcomer|provider stage care|gold"] = "IN", ["dr stranger|provider stage care|gold"] = "OON" },
            JsonSerializer.Deserialize<Dictionary<string, string>>(map!));
    }

    [Fact]
    public async Task Facility_without_participation_pauses_and_an_uploaded_file_then_a_skip_let_the_run_finish()
    {
        // F1 is at the facility created below, and F2 is at a location with no facility record;
        // only F1's facility is listed in the file.
        var (sessionId, organizationId) = await SessionAsync(Claim("F1", "Facility Stage Plans", "Gold", location: "Northside Surgery Center"),
            Claim("F2", "Facility Stage Plans", "Gold", location: "Office"));
        await PayerAsync(organizationId, "Facility Stage Plans", "Gold");
        // The facility needs an owning entity, so one is created first in the same organization.
        var entityId = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityCommand", new
        {
            legalName = "Northside Group", groupNpi = "1234567890", taxId = "12-3456789", type = "Hospital", specialties = Array.Empty<string>(), organizationId
        }));
        Assert.True((await _api.PostAsync("CreateFacilityCommand", new
        {
            organizationId, name = "Northside Surgery Center", facilityType = "ASC", addressLine1 = "1 Main St", zipCode = "78701", entityId
        })).IsSuccessStatusCode);

        await _api.PostAsync("StartArAnalysisCommand", new { sessionId });
        await _api.WaitForSessionAsync(sessionId, "EnrichmentPending", "Facility Participation Validation");
        var file = await DownloadAsync("DownloadFacilityParticipationNotFoundFileQuery", sessionId);
        Assert.Equal("Northside Surgery Center", Assert.Single(Rows(file))["Facility Name"]);

        // Cell (2, 8) is the status cell of the single listed row, filled OON.
        var filled = Workbook(file, sheet => sheet.Cell(2, 8).Value = "OON");
        var preview = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("UploadFacilityParticipationNotFoundFileCommand",
            new { sessionId, fileStream = filled, fileName = "facilities.xlsx" }));
        // One combination, marked out of network, none unfilled.
        Assert.Equal((1, 0, 1, 0), (preview.GetProperty("totalCombos").GetInt32(), preview.GetProperty("inNetworkCount").GetInt32(),
            preview.GetProperty("outOfNetworkCount").GetInt32(), preview.GetProperty("unfilledCount").GetInt32()));
        // Straight after this upload the session is still waiting at EnrichmentPending; the test
        // lets it finish with a skip.
        Assert.Equal("EnrichmentPending", (await _api.ProcessingStatusAsync(sessionId)).GetProperty("sessionStatus").GetString());

        Assert.True((await _api.PostAsync("SkipFacilityParticipationNotFoundCommand", new { sessionId })).IsSuccessStatusCode);
        var done = await _api.WaitForSessionAsync(sessionId, "Completed");
        Assert.Equal(ArValidationStepStatus.Passed, Step(done, "Facility Participation Validation"));
        var map = await ReadSessionAsync(sessionId, s => s.FacilityParticipationStatusMapJson);
        // The facility key is facility, payer and plan in lower case, joined by '|'.
        Assert.Equal("OON", JsonSerializer.Deserialize<Dictionary<string, string>>(map!)!["northside surgery center|facility stage plans|gold"]);
    }

    [Fact]
    public async Task Start_needs_a_validated_intake_and_a_run_that_cannot_read_it_marks_the_session_failed()
    {
        var (sessionId, _) = await SessionAsync(Claim("X1", "Failing Mutual", "Gold"));
        // Starting is refused with 422 while the session is ValidationFailed, and an unknown id
        // gets 404.
        await UpdateAsync(sessionId, s => s.SessionStatus = ArAnalysisSessionStatus.ValidationFailed);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await _api.PostAsync("StartArAnalysisCommand", new { sessionId })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("StartArAnalysisCommand", new { sessionId = Guid.NewGuid() })).StatusCode);

        // With a passed status but an intake path that has no file, the start is accepted and the
        // run fails in the background.
        await UpdateAsync(sessionId, s =>
        {
            s.SessionStatus = ArAnalysisSessionStatus.ValidationCompleted;
            s.IntakeFileStoragePath = "ARAnalysis/missing.xlsx";
        });
        Assert.True((await _api.PostAsync("StartArAnalysisCommand", new { sessionId })).IsSuccessStatusCode);
        // Polls up to 50 times at 100 ms, about five seconds, and ends early once the status reads
        // Failed.
        for (var i = 0; i < 50 && (await _api.ProcessingStatusAsync(sessionId)).GetProperty("sessionStatus").GetString() != "Failed"; i++)
            await Task.Delay(100);
        var log = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetSessionLogQuery", new { sessionId }));
        // The newest log event records the failure at the Intake stage, with a message that the
        // file could not be opened.
        var failure = log.GetProperty("events").EnumerateArray().Last();
        Assert.Equal(("PipelineFailed", "Intake"), (failure.GetProperty("eventType").GetString(), failure.GetProperty("stage").GetString()));
        Assert.Contains("could not be opened", failure.GetProperty("detailsJson").GetString());
    }

    [Fact]
    public async Task Value_stage_choices_are_stored_and_resume_the_run_only_while_it_waits_for_them()
    {
        // One claim with its payer and plan seeded, run to completion first.
        var (sessionId, organizationId) = await SessionAsync(Claim("V1", "Value Stage Mutual", "Gold"));
        await PayerAsync(organizationId, "Value Stage Mutual", "Gold");
        await _api.PostAsync("StartArAnalysisCommand", new { sessionId });
        await _api.WaitForSessionAsync(sessionId, "Completed");

        // As the value stage leaves a session waiting for a custom fee schedule: a mode is stored without a
        // run, and the back button returns to the mode choice, whose answer resumes the run.
        await UpdateAsync(sessionId, s => (s.SessionStatus, s.ValueCalculationStatus) = (ArAnalysisSessionStatus.EnrichmentPending, ArValidationStepStatus.AwaitingCustomFs));
        // With EntityFs the strategy sent is not stored and the stage stays Completed, so storing
        // the mode starts no run.
        Assert.True((await _api.PostAsync("SetFsApplicationModeCommand", new { sessionId, mode = "EntityFs", commercialInStrategy = "CustomFeeSchedule" })).IsSuccessStatusCode);
        Assert.Null(await ReadSessionAsync(sessionId, s => s.CommercialInStrategy));
        Assert.Equal("Completed", await ReadSessionAsync(sessionId, s => s.CurrentStage));
        // Going back to the mode choice is allowed once; a second request gets 400.
        Assert.True((await _api.PostAsync("RevertToFsModeSelectionCommand", new { sessionId })).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("RevertToFsModeSelectionCommand", new { sessionId })).StatusCode);

        // Choosing CustomFs with the strategy resumes the run, which stops at Value Calculation
        // and waits for a schedule.
        Assert.True((await _api.PostAsync("SetFsApplicationModeCommand", new { sessionId, mode = "CustomFs", commercialInStrategy = "CustomFeeSchedule" })).IsSuccessStatusCode);
        await _api.WaitForSessionAsync(sessionId, "EnrichmentPending", "Value Calculation");
        Assert.Equal(FeeScheduleApplicationMode.CustomFs, await ReadSessionAsync(sessionId, s => s.FsApplicationMode));
        Assert.Equal(CommercialInStrategy.CustomFeeSchedule, await ReadSessionAsync(sessionId, s => s.CommercialInStrategy));

        using var fees = new XLWorkbook();
        // A header row plus two fee lines: 99213 with a blank modifier and relative value, and
        // 99214 with modifier 25. lineCount comes back as 2.
        fees.AddWorksheet("Fees").Cell(1, 1).InsertData(new[] { new object[] { "CPT", "Modifier", "Relative Value", "Fee" }, ["99213", "", "", 95.5], ["99214", "25", 1.5, 140] });
        using var content = new MemoryStream();
        fees.SaveAs(content);
        var uploaded = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("UploadCustomFeeScheduleCommand",
            new { sessionId, fileStream = Convert.ToBase64String(content.ToArray()), fileName = "session-fees.xlsx", scope = "Expected" }));
        Assert.Equal((2, "Expected"), (uploaded.GetProperty("lineCount").GetInt32(), uploaded.GetProperty("scope").GetString()));
        Assert.Equal("session-fees.xlsx", await ReadSessionAsync(sessionId, s => s.CustomFeeScheduleName));
        // The schedule the value stage waited for lets the run finish.
        await _api.WaitForSessionAsync(sessionId, "Completed");

        // With the run completed and not waiting for a percentage, submitting one is refused with
        // 422.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await _api.PostAsync("SubmitArAnalysisInputsCommand", new { sessionId, commercialMedicareMultiplierPct = 120 })).StatusCode);
        await UpdateAsync(sessionId, s => s.ValueCalculationStatus = ArValidationStepStatus.AwaitingMedicarePercentage);
        // Zero is refused even while the percentage is awaited. 120 is accepted, resumes the run
        // and is stored as 120m.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await _api.PostAsync("SubmitArAnalysisInputsCommand", new { sessionId, commercialMedicareMultiplierPct = 0 })).StatusCode);
        Assert.True((await _api.PostAsync("SubmitArAnalysisInputsCommand", new { sessionId, commercialMedicareMultiplierPct = 120 })).IsSuccessStatusCode);
        var done = await _api.WaitForSessionAsync(sessionId, "Completed");
        Assert.Equal(ArValidationStepStatus.Completed, Step(done, "Value Calculation"));
        Assert.Equal(120m, await ReadSessionAsync(sessionId, s => s.CommercialMedicareMultiplierPct));
    }
}

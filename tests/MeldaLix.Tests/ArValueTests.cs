/*
 * Drives the A/R value stage end to end over HTTP and checks its figures against amounts worked
 * out by hand. Each test first builds its own pricing through the API: a payer, a plan, a state
 * fee schedule with lines, an applicability rule and, where needed, provider participation. That
 * set-up is keyed by a state code of its own, so one test's schedule never prices another's
 * claims. The test then fills the intake workbook template with claim lines and creates a session
 * from it. It either asks for a dry run, or starts the analysis, waits on the session status and
 * reads the stored claim details, skip logs and diagnostics. The recovery test instead writes
 * claim details straight into the database and reads back the estimate and the totals it saves on
 * the session.
 */
using System.Text.Json;
using ClosedXML.Excel;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace MeldaLix.Tests;

/// <summary>
/// The value stage of the A/R pipeline and the requests that read what it leaves: expected
/// reimbursement and underpayment per claim and line, the dry run, diagnostics and the recovery
/// estimate. Amounts in the comments are worked out by hand from the fee schedule lines set up.
/// </summary>
[Collection(ApiCollection.Name)]
public class ArValueTests
{
    /// <summary>
    /// The fixture is shared through the xUnit collection, so its database and configuration
    /// outlive each test; that is why every test keys its data by its own state code or by fresh
    /// ids.
    /// </summary>
    private readonly ApiFactory _api;

    public ArValueTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Posts the named request and deserializes the reply into T. The optional client is passed
    /// through so the recovery test can act as its organization user.
    /// </summary>
    private async Task<T> ReadAsync<T>(string name, object body, HttpClient? client = null) =>
        await ApiFactory.ReadAsync<T>(await _api.PostAsync(name, body, client));

    /// <summary>A session made from the intake template filled with the given lines (header to value).</summary>
    private async Task<Guid> SessionAsync(IEnumerable<Dictionary<string, object>> lines, HttpClient? client = null)
    {
        // The template arrives base64-encoded in the content property; GetBytesFromBase64 throws
        // if that text is not valid base64.
        var template = (await ReadAsync<JsonElement>("GetArIntakeTemplateQuery", new { }, client)).GetProperty("content").GetBytesFromBase64();
        using var workbook = new XLWorkbook(new MemoryStream(template));
        var sheet = workbook.Worksheet(1);
        // Clearing row 2 drops whatever the template holds there, so the given lines alone fill
        // the sheet from row 2 downwards.
        sheet.Row(2).Clear();
        // Maps each header text in row 1 to its column number. A header repeated in the template
        // makes ToDictionary throw, and a line naming a header the template lacks throws
        // KeyNotFoundException at the indexer below.
        var columns = sheet.Row(1).CellsUsed().ToDictionary(c => c.GetString(), c => c.Address.ColumnNumber);
        var row = 2;
        foreach (var line in lines)
        {
            foreach (var (header, value) in line)
                sheet.Cell(row, columns[header]).Value = XLCellValue.FromObject(value);
            row++;
        }
        // The filled workbook is saved into a fresh stream and sent base64-encoded as a file
        // intake; the returned sessionId is the one every later call names.
        using var content = new MemoryStream();
        workbook.SaveAs(content);
        var created = await ReadAsync<JsonElement>("CreateArAnalysisSessionCommand", new
        {
            practiceName = "Value Practice",
            sourceType = "FileIntake",
            intakeFileStream = Convert.ToBase64String(content.ToArray()),
            intakeFileName = "intake.xlsx"
        }, client);
        return created.GetProperty("sessionId").GetGuid();
    }

    /// <summary>
    /// An Insurance payer with a commercial plan, a PFS schedule of the state with the given fees,
    /// and the rule that prices the state's commercial claims from it; the state keeps one test's
    /// set-up apart from the others'.
    /// </summary>
    private async Task<Pricing> PricingAsync(string state, params (string Cpt, decimal Fee)[] fees)
    {
        var organizationId = await PayerPlanTests.OrganizationIdAsync(_api);
        // The Guid in the payer name keeps each call's payer distinct, even if a state code were
        // reused.
        var payer = $"Payer {state} {Guid.NewGuid():N}";
        // The payer's entity type and category are the ones the applicability rule below matches
        // on as responsible payer and payer category.
        var payerId = await ReadAsync<Guid>("CreatePayerCommand", new { payerName = payer, aliases = "", entityType = "Insurance", insuranceSubCategory = "Commercial", organizationId });
        // The plan's state and Commercial category are what the rule matches. Its 80% plan
        // responsibility is the share the out-of-network test expects, turning a fee of 100 into
        // 80.
        var planId = await ReadAsync<Guid>("CreatePlanCommand", new
        {
            payerId, organizationId, planName = "Choice PPO", state, planCategory = "Commercial", planType = "PPO", planProduct = "Group",
            planFunding = "SelfFunded", oonBenefits = true, planResponsibilityPct = 80m, status = "Active"
        });
        // A state-wide non-facility PFS schedule for 2025, the year of the fixed 01/10/2025
        // service date that Line writes on every row.
        var scheduleId = await ReadAsync<Guid>("CreateFeeScheduleCommand", new
        {
            scheduleCode = $"PFS-{state}", category = "PFS", state, geoType = "State", billingType = "NonFacility",
            years = new[] { 2025 }, quarters = Array.Empty<int>(), calculationModel = "Standard", multiplierPct = 1m, status = "Active"
        });
        // Each code and fee pair becomes one schedule line. A code left out here, such as 99215 or
        // 99999 in the tests, has no fee and leaves its claim unpriced.
        foreach (var (cpt, fee) in fees)
            await ReadAsync<Guid>("CreateFeeScheduleLineCommand", new { feeScheduleId = scheduleId, cptHcpcs = cpt, feeAmount = fee });
        // Ties commercial Insurance claims of this state to the PFS schedule, priced on the full
        // allowed amount.
        await ReadAsync<Guid>("CreateApplicabilityRuleCommand", new
        {
            sortOrder = 0, ruleSetName = "Value tests", displayName = $"Commercial {state}", responsiblePayerEntityType = "Insurance",
            primaryPayerEntityType = "", responsiblePlanType = "Commercial", providerParticipation = "NotApplicable", payerCategory = "Insurance",
            feeScheduleApplied = "PFS", merCalculationScope = "FullAllowedAmount", state
        });
        return new Pricing(payer, "Choice PPO", payerId, planId);
    }

    /// <summary>
    /// Holds the payer and plan names written into intake rows, and the ids that participation
    /// records need.
    /// </summary>
    private record Pricing(string Payer, string Plan, Guid PayerId, Guid PlanId);

    /// <summary>A rendering provider of the given participation in the pricing's plan.</summary>
    private async Task ParticipationAsync(Pricing pricing, string provider, string npi, string participation)
    {
        // The provider name links intake lines to this participation in these tests: Line defaults
        // to "Dr Value", and "Dr In" and "Dr Out" are passed both here and to Line.
        var providerId = await ReadAsync<Guid>("CreateEntityProviderCommand", new
        {
            entityIds = Array.Empty<Guid>(), providerName = provider, npi, ssn = "", credential = "MD", primarySpecialty = "FamilyPractice"
        });
        await ReadAsync<Guid>("CreateRenderingProviderPlanParticipationCommand", new
        {
            entityProviderId = providerId, payerId = pricing.PayerId, planId = pricing.PlanId, participationStatus = participation, source = "Credentialing"
        });
    }

    /// <summary>One intake line of a claim served on 01/10/2025 in the state.</summary>
    private static Dictionary<string, object> Line(string claimId, string state, Pricing pricing, string cpt,
        decimal paid, decimal units = 1, string modifiers = "", decimal billed = 500m, decimal? adjustment = null,
        decimal? patientResponsibility = null, string provider = "Dr Value")
    {
        // Every line shares one entity, zip, POS 11 and the 01/10/2025 service date; billed
        // defaults to 500, which only the tier test changes.
        var line = new Dictionary<string, object>
        {
            ["Client Claim ID"] = claimId, ["Client Entity Name"] = "Value Clinic", ["Rendering Provider Name"] = provider,
            ["Date of Service"] = "01/10/2025", ["Primary Payer Name"] = pricing.Payer, ["Primary Plan Name"] = pricing.Plan,
            ["State"] = state, ["Zip Code"] = "10001", ["POS"] = "11", ["CPT/HCPCS"] = cpt, ["Modifiers"] = modifiers, ["Units"] = units,
            ["Billed Amount"] = billed, ["Insurance Payment"] = paid
        };
        // Adjustment and patient responsibility are set only when given, so otherwise those cells
        // stay empty rather than zero.
        if (adjustment != null)
            line["Adjustment Amount"] = adjustment.Value;
        if (patientResponsibility != null)
            line["Patient Responsibility"] = patientResponsibility.Value;
        return line;
    }

    /// <summary>
    /// Single throws unless exactly one step carries the name, so a renamed or repeated step fails
    /// the test right here.
    /// </summary>
    private static string Step(JsonElement status, string name) =>
        status.GetProperty("steps").EnumerateArray().Single(s => s.GetProperty("name").GetString() == name).GetProperty("status").GetString()!;

    /// <summary>
    /// Single fails the test if the claim id is missing or appears more than once in the list.
    /// </summary>
    private static JsonElement Claim(JsonElement claims, string id) =>
        claims.EnumerateArray().Single(c => c.GetProperty("clientClaimId").GetString() == id);

    private static JsonElement ClaimLine(JsonElement claim, string cpt) =>
        claim.GetProperty("lineDetails").EnumerateArray().Single(l => l.GetProperty("cptHcpcs").GetString() == cpt);

    /// <summary>
    /// GetDecimal reads the JSON number as a decimal, so amounts like 100.01 compare exactly.
    /// </summary>
    private static decimal Amount(JsonElement element, string name) => element.GetProperty(name).GetDecimal();

    [Fact]
    public async Task Dry_run_prices_lines_from_the_schedule_with_units_modifiers_bundling_and_denials_and_saves_nothing()
    {
        const string state = "V1";
        var pricing = await PricingAsync(state, ("99213", 100m), ("99214", 150m), ("11055", 200m), ("11056", 80m));
        // 11056 beside 11055 is reduced to half, unless it carries modifier 59.
        await ReadAsync<Guid>("CreateBundlingReductionRuleCommand", new
        {
            primaryCptCode = "11055", secondaryCptCode = "11056", reductionFactor = 0.5m, modifier59Override = true, ruleType = "Reduction"
        });
        // Seven lines make five claims: A1 with two units; A2 a bundled pair whose secondary is
        // unpaid but adjusted; A3 the same pair with modifier 59; A4 with modifier 80; and A5 a
        // code with no fee.
        var sessionId = await SessionAsync([
            Line("A1", state, pricing, "99213", paid: 150m, units: 2),
            Line("A2", state, pricing, "11055", paid: 100m),
            Line("A2", state, pricing, "11056", paid: 0m, adjustment: 40m),
            Line("A3", state, pricing, "11055", paid: 200m),
            Line("A3", state, pricing, "11056", paid: 0m, modifiers: "59"),
            Line("A4", state, pricing, "99214", paid: 10m, modifiers: "80"),
            Line("A5", state, pricing, "99215", paid: 0m)
        ]);

        // The dry run computes every figure without storing it, as the two counts at the end
        // confirm.
        var dryRun = await ReadAsync<JsonElement>("DryRunArAnalysisQuery", new { sessionId });
        var claims = dryRun.GetProperty("claims");

        // 2 units x 100 = 200, less 150 paid.
        var a1 = Claim(claims, "A1");
        Assert.Equal(200m, Amount(a1, "claimMerFs"));
        Assert.Equal(50m, Amount(a1, "claimUnderpayment"));
        // An underpayment of 50 lies at or below 100, which the tier test places in LOW.
        Assert.Equal("LOW", a1.GetProperty("priorityTier").GetString());
        Assert.Equal("Commercial", a1.GetProperty("planCategory").GetString());
        Assert.Equal("NonFacility", a1.GetProperty("serviceType").GetString());

        // 200 + 80 x 0.5 = 240, less 100 paid; the unpaid adjusted line is denied, the claim mixed.
        var a2 = Claim(claims, "A2");
        // The secondary line's fee is 80 x 0.5 = 40, and with nothing paid, all of it is owed.
        Assert.Equal(40m, Amount(ClaimLine(a2, "11056"), "cptMerFs"));
        Assert.Equal(40m, Amount(ClaimLine(a2, "11056"), "cptUnderpaymentFs"));
        Assert.Equal("DeniedAdjustedOff", ClaimLine(a2, "11056").GetProperty("noPayDenialCategory").GetString());
        // One paid line beside one denied line gives the claim the Mixed category.
        Assert.Equal("Mixed", a2.GetProperty("noPayDenialCategory").GetString());
        Assert.Equal(140m, Amount(a2, "claimUnderpayment"));
        // 140 lies in the band above 100 and up to 250, which the tier test places in URGENT.
        Assert.Equal("URGENT", a2.GetProperty("priorityTier").GetString());

        // Modifier 59 keeps the full 80.
        Assert.Equal(80m, Amount(ClaimLine(Claim(claims, "A3"), "11056"), "cptMerFs"));
        // The assistant surgeon modifier leaves 16% of 150.
        Assert.Equal(24m, Amount(Claim(claims, "A4"), "claimMerFs"));

        // No fee for 99215: the claim is kept unpriced and named in the issues.
        var a5 = Claim(claims, "A5");
        Assert.False(a5.GetProperty("isMerApplicable").GetBoolean());
        Assert.Equal(0m, Amount(a5, "claimUnderpayment"));
        Assert.Contains(dryRun.GetProperty("issues").EnumerateArray(), i => i.GetProperty("clientClaimId").GetString() == "A5"
            && i.GetProperty("message").GetString()!.Contains("99215"));
        // Only A5 is skipped; A1 to A4 are priced.
        Assert.Equal(1, dryRun.GetProperty("skippedClaimCount").GetInt32());
        // A3 is 200 + 80 = 280 less 200 paid, and A4 is 24 less 10 paid; A5 adds nothing.
        Assert.Equal(50m + 140m + 80m + 14m, Amount(dryRun, "totalUnderpayment"));

        // Both the claim details and the skip log stay empty for this session after a dry run.
        Assert.Equal(0, await _api.WithDbAsync(db => db.ArAnalysisClaimDetails.CountAsync(d => d.ArAnalysisSessionId == sessionId)));
        Assert.Equal(0, await _api.WithDbAsync(db => db.ArMerSkipLogs.CountAsync(d => d.ArAnalysisSessionId == sessionId)));
    }

    [Fact]
    public async Task Priority_tiers_take_their_upper_bounds_and_low_takes_ten_thousand_and_up()
    {
        const string state = "V2";
        // With the fee and billed amount both 10000, the paid amount alone sets each underpayment;
        // for example, 10000 - 9899.99 = 100.01.
        var pricing = await PricingAsync(state, ("99213", 10000m));
        // The values come in pairs that straddle each bound (100 and 100.01, 250 and 250.01, 1000
        // and 1000.01), then 0 paid gives an underpayment of 10000.
        decimal[] paid = [9900m, 9899.99m, 9750m, 9749.99m, 9000m, 8999.99m, 0m];
        // Claim ids T0 to T6 follow the order of the paid list, and the assertion below depends on
        // that order.
        var sessionId = await SessionAsync(paid.Select((p, i) => Line($"T{i}", state, pricing, "99213", paid: p, billed: 10000m)));

        var claims = (await ReadAsync<JsonElement>("DryRunArAnalysisQuery", new { sessionId })).GetProperty("claims");
        // Underpayments 100, 100.01, 250, 250.01, 1000, 1000.01 and 10000.
        Assert.Equal(["LOW", "URGENT", "URGENT", "HIGH", "HIGH", "MEDIUM", "LOW"],
            paid.Select((_, i) => Claim(claims, $"T{i}").GetProperty("priorityTier").GetString()));
    }

    [Fact]
    public async Task Run_stores_claim_details_skip_logs_and_diagnostics_and_the_dry_run_gives_the_same_figures()
    {
        const string state = "V3";
        var pricing = await PricingAsync(state, ("99213", 100m), ("99214", 150m));
        // Makes Dr Value, the default provider on every line, in network for the plan.
        await ParticipationAsync(pricing, "Dr Value", "1888888883", "InNetwork");
        // R1 is partly paid, R2 is unpaid with 20 of patient responsibility, and R3 uses a code
        // with no schedule line.
        var sessionId = await SessionAsync([
            Line("R1", state, pricing, "99213", paid: 60m),
            Line("R2", state, pricing, "99214", paid: 0m, patientResponsibility: 20m),
            Line("R3", state, pricing, "99999", paid: 0m)
        ]);
        // EntityFs mode is set before the run starts; the dry run at the end reads the same
        // session and must agree with the stored figures.
        Assert.True((await _api.PostAsync("SetFsApplicationModeCommand", new { sessionId, mode = "EntityFs" })).IsSuccessStatusCode);

        // Diagnostics are switched on through the shared configuration for this run only. The
        // finally block turns them off even if starting or waiting fails, since other tests use
        // the same factory.
        var configuration = _api.Services.GetRequiredService<IConfiguration>();
        configuration["ArDiagnostics:Enabled"] = "true";
        JsonElement status;
        try
        {
            Assert.True((await _api.PostAsync("StartArAnalysisCommand", new { sessionId })).IsSuccessStatusCode);
            status = await _api.WaitForSessionAsync(sessionId, "Completed");
        }
        finally
        {
            configuration["ArDiagnostics:Enabled"] = "false";
        }
        Assert.Equal("Completed", Step(status, "Claim Categorization"));
        // In this run, where R3 cannot be priced, Value Calculation ends CompletedWithErrors while
        // the steps before and after it complete.
        Assert.Equal("CompletedWithErrors", Step(status, "Value Calculation"));
        Assert.Equal("Completed", Step(status, "Underpayment"));

        var details = await ReadAsync<JsonElement>("GetArAnalysisClaimDetailsQuery", new { sessionId });
        // All three claims are stored, the unpriced R3 included.
        Assert.Equal(3, details.GetProperty("totalCount").GetInt32());
        var claims = details.GetProperty("items");
        // 100 less 60 paid; the line denied to the patient is owed its whole 150.
        Assert.Equal((100m, 40m), (Amount(Claim(claims, "R1"), "claimMerFs"), Amount(Claim(claims, "R1"), "claimUnderpayment")));
        // R2's only line is denied as patient responsibility, yet it counts as owed in full, and
        // 150 puts the claim in URGENT.
        var r2 = ClaimLine(Claim(claims, "R2"), "99214");
        Assert.Equal((150m, 150m, "DeniedPR"), (Amount(r2, "cptMerFs"), Amount(r2, "cptUnderpaymentFs"), r2.GetProperty("noPayDenialCategory").GetString()));
        Assert.Equal("URGENT", Claim(claims, "R2").GetProperty("priorityTier").GetString());
        Assert.False(Claim(claims, "R3").GetProperty("isMerApplicable").GetBoolean());
        // SingleAsync requires exactly one skip log for the session: R3's, naming the missing
        // code.
        var skip = await _api.WithDbAsync(db => db.ArMerSkipLogs.SingleAsync(l => l.ArAnalysisSessionId == sessionId));
        Assert.Equal("R3", skip.ClientClaimId);
        Assert.Contains("99999", skip.Reason);

        var diagnostics = await ReadAsync<JsonElement>("GetArAnalysisDiagnosticsQuery", new { sessionId });
        // 40 for R1 + 150 for R2 + 0 for R3.
        Assert.Equal(190m, Amount(diagnostics, "totalUnderpayment"));
        Assert.Equal(3, diagnostics.GetProperty("claims").GetArrayLength());
        // Expects a Fee entry for R1 carrying its scheduled 100, and at least one Skip entry.
        Assert.Contains(diagnostics.GetProperty("entries").EnumerateArray(), e => e.GetProperty("clientClaimId").GetString() == "R1"
            && e.GetProperty("step").GetString() == "Fee" && Amount(e, "amount") == 100m);
        Assert.Contains(diagnostics.GetProperty("entries").EnumerateArray(), e => e.GetProperty("step").GetString() == "Skip");

        // The dry run over the completed session must reproduce each claim's stored fee and
        // underpayment, so both paths price alike.
        var dryRun = await ReadAsync<JsonElement>("DryRunArAnalysisQuery", new { sessionId });
        foreach (var id in new[] { "R1", "R2", "R3" })
        {
            Assert.Equal(Amount(Claim(claims, id), "claimMerFs"), Amount(Claim(dryRun.GetProperty("claims"), id), "claimMerFs"));
            Assert.Equal(Amount(Claim(claims, id), "claimUnderpayment"), Amount(Claim(dryRun.GetProperty("claims"), id), "claimUnderpayment"));
        }
        Assert.Equal(190m, Amount(dryRun, "totalUnderpayment"));
    }

    [Fact]
    public async Task Commercial_claims_in_network_wait_for_and_take_the_medicare_percentage_and_out_of_network_the_plans_share()
    {
        const string state = "V4";
        var pricing = await PricingAsync(state, ("99213", 100m));
        // Two providers in the same plan, one in network and one out, so the two claims differ
        // only by participation.
        await ParticipationAsync(pricing, "Dr In", "1888888881", "InNetwork");
        await ParticipationAsync(pricing, "Dr Out", "1888888882", "OutOfNetwork");
        var sessionId = await SessionAsync([
            Line("N1", state, pricing, "99213", paid: 100m, provider: "Dr In"),
            Line("O1", state, pricing, "99213", paid: 50m, provider: "Dr Out")
        ]);
        // The MedicarePercent strategy for in-network commercial claims needs a percentage the
        // session does not have yet.
        Assert.True((await _api.PostAsync("SetFsApplicationModeCommand", new { sessionId, mode = "CustomFs", commercialInStrategy = "MedicarePercent" })).IsSuccessStatusCode);
        Assert.True((await _api.PostAsync("StartArAnalysisCommand", new { sessionId })).IsSuccessStatusCode);
        // The run pauses in EnrichmentPending, with Value Calculation awaiting that percentage.
        Assert.Equal("AwaitingMedicarePercentage", Step(await _api.WaitForSessionAsync(sessionId, "EnrichmentPending"), "Value Calculation"));

        // Submitting 150% lets the run go on; it is then awaited until Completed.
        Assert.True((await _api.PostAsync("SubmitArAnalysisInputsCommand", new { sessionId, commercialMedicareMultiplierPct = 150m })).IsSuccessStatusCode);
        await _api.WaitForSessionAsync(sessionId, "Completed");
        var claims = (await ReadAsync<JsonElement>("GetArAnalysisClaimDetailsQuery", new { sessionId })).GetProperty("items");

        // In network: 150% of 100, less 100 paid.
        var inNetwork = Claim(claims, "N1");
        Assert.Equal(("InNetwork", 150m, 50m), (inNetwork.GetProperty("commercialSubCategory").GetString(), Amount(inNetwork, "claimMerFs"), Amount(inNetwork, "claimUnderpayment")));
        // Out of network: the plan's 80% of 100, less 50 paid.
        var outOfNetwork = Claim(claims, "O1");
        // claimMerFs keeps the schedule's 100, while claimMerOonAdjusted applies the plan's 80%;
        // the 30 underpayment is 80 less the 50 paid.
        Assert.Equal(("OutOfNetwork", 100m, 80m, 30m), (outOfNetwork.GetProperty("commercialSubCategory").GetString(),
            Amount(outOfNetwork, "claimMerFs"), Amount(outOfNetwork, "claimMerOonAdjusted"), Amount(outOfNetwork, "claimUnderpayment")));
        // The line-level out-of-network underpayment matches the claim's 30.
        Assert.Equal(30m, Amount(ClaimLine(outOfNetwork, "99213"), "cptUnderpaymentOon"));
    }

    [Fact]
    public async Task Recovery_estimate_charges_each_claim_the_fee_of_its_age_band()
    {
        // The same organization-user client creates the tiers, the session and the estimate.
        var (client, _) = await EntityTests.OrganizationUserAsync(_api);
        // The tiers replace any already set. The bands meet at 12 and 36 months, and the last band
        // has no upper bound.
        var tiers = await _api.PostAsync("ReplaceRecoveryServiceFeeTiersCommand", new
        {
            tiers = new object[]
            {
                new { label = "<=1y", fromMonths = 0, toMonths = 12, feePct = 20m, sortOrder = 0 },
                new { label = "1-3y", fromMonths = 12, toMonths = 36, feePct = 30m, sortOrder = 1 },
                new { label = "3y+", fromMonths = 36, toMonths = (int?)null, feePct = 50m, sortOrder = 2 }
            }
        }, client);
        // On failure, the reply body becomes the assertion message.
        Assert.True(tiers.IsSuccessStatusCode, await tiers.Content.ReadAsStringAsync());
        // One minimal line is enough to create the session; the claims the estimate reads are
        // written straight to the database below.
        var sessionId = await SessionAsync([new() { ["Client Claim ID"] = "E1", ["Date of Service"] = "01/10/2025", ["CPT/HCPCS"] = "99213", ["Billed Amount"] = 1 }], client);

        // Ages 3, 18 and 40 months; the two within three years were billed 1000 and paid 600, so
        // the collection ratio is 60%.
        await _api.WithDbAsync(async db =>
        {
            // IgnoreQueryFilters reads the session past EF Core's global query filters. Its
            // UploadedAt is the reference date from which claim ages are counted.
            var uploadedAt = (await db.ARAnalysisSessions.IgnoreQueryFilters().SingleAsync(s => s.Id == sessionId)).UploadedAt.UtcDateTime;
            // Each service date lies its months plus one day before the upload, so ages of 3, 18
            // and 40 months fall inside the 0-12, 12-36 and 36+ bands.
            foreach (var (id, months, underpayment, billed, paid) in new[] { ("E1", 3, 100m, 400m, 240m), ("E2", 18, 200m, 600m, 360m), ("E3", 40, 400m, 500m, 0m) })
            {
                db.ArAnalysisClaimDetails.Add(new ArAnalysisClaimDetail
                {
                    Id = Guid.NewGuid(), ArAnalysisSessionId = sessionId, ClientClaimId = id,
                    DateOfService = uploadedAt.AddMonths(-months).AddDays(-1).ToString("yyyy-MM-dd"),
                    ClaimUnderpayment = underpayment, TotalBilledAmount = billed, TotalInsurancePayment = paid
                });
            }
            // Saving here makes the rows visible to the estimate request that follows.
            return await db.SaveChangesAsync();
        });

        // Client figures: 100 + 200 + 400 = 700 at most, and 700 x 60% = 420 adjusted.
        var estimate = await ReadAsync<JsonElement>("EstimateRecoveryServiceValueCommand", new { sessionId }, client);
        // Company: 100 x 20% + 200 x 30% + 400 x 50% = 280 at most, 280 x 60% = 168 adjusted.
        Assert.Equal(700m, estimate.GetProperty("clientMaxRecovery").GetDecimal());
        Assert.Equal(420m, estimate.GetProperty("clientAdjustedRecovery").GetDecimal());
        Assert.Equal(280m, estimate.GetProperty("companyMaxServiceRevenue").GetDecimal());
        Assert.Equal(168m, estimate.GetProperty("companyAdjustedServiceRevenue").GetDecimal());
        // E3, with nothing paid, stays out of the ratio; counting it would give 600 / 1500 = 40%.
        Assert.Equal(60m, estimate.GetProperty("collectionRatioPct").GetDecimal());
        // One claim falls in each of the three tiers.
        Assert.Equal(new[] { 1, 1, 1 }, estimate.GetProperty("breakdown").EnumerateArray().Select(t => t.GetProperty("claimCount").GetInt32()));

        // The estimate also writes its totals and the tier fees it used onto the session.
        var session = await _api.WithDbAsync(db => db.ARAnalysisSessions.IgnoreQueryFilters().SingleAsync(s => s.Id == sessionId));
        Assert.Equal(700m, session.MaxPotentialRecovery);
        Assert.Equal(168m, session.CompanyAdjustedServiceRevenue);
        Assert.Contains("1-3y", session.EstimationContingencyFeesJson);
    }
}

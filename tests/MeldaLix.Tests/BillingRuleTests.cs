/*
 * Tests the billing-rule endpoints of the API: bundling and reduction rules, procedure grouping
 * rules and applicability rules. Each kind of rule has a round-trip test and a rules test. The
 * round-trip test creates rows, finds one in the list, updates it, reads it back and deletes it.
 * The rules test expects 400 for invalid bodies or an empty id and 404 for an unknown id. Every
 * call posts a named command or query with an anonymous object as its JSON body, through the
 * shared ApiFactory. ReadAsync and StatusAsync wrap that post for the two ways the tests check
 * answers.
 */
using System.Net;
using System.Text.Json;

namespace MeldaLix.Tests;

/// <summary>
/// xUnit gives every class in this collection the same ApiFactory fixture and does not run these
/// classes in parallel with each other.
/// </summary>
[Collection(ApiCollection.Name)]
public class BillingRuleTests
{
    private readonly ApiFactory _api;

    /// <summary>
    /// The fixture is injected by xUnit as the collection fixture, not created per test.
    /// </summary>
    public BillingRuleTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Posts the named request, then hands the response to ApiFactory.ReadAsync to read the body as
    /// a JsonElement, so tests can walk any shape of reply.
    /// </summary>
    private async Task<JsonElement> ReadAsync(string name, object body) =>
        await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync(name, body));

    /// <summary>
    /// Keeps only the status code; the response body is ignored, so this suits calls that are
    /// expected to fail or that return nothing of interest.
    /// </summary>
    private async Task<HttpStatusCode> StatusAsync(string name, object body) =>
        (await _api.PostAsync(name, body)).StatusCode;

    /// <summary>
    /// By default this builds a create body for a Medicare out-of-network rule with an insurance
    /// responsible payer. Passing an id turns it into an update body. The other parameters let each
    /// test vary only the payer and plan fields it checks.
    /// </summary>
    private static object Applicability(object? id = null, string responsible = "Insurance", string? primary = "",
        string? responsiblePlanType = "Medicare", string? primaryPlanType = null, decimal? multiplierPct = null,
        string displayName = "Medicare out of network", string? state = null, string? placeOfService = null) => new
    {
        id, sortOrder = 1, ruleSetName = "Default", displayName,
        responsiblePayerEntityType = responsible, primaryPayerEntityType = primary,
        responsiblePlanType, primaryPlanType,
        providerParticipation = "OutOfNetwork", payerCategory = "Insurance", feeScheduleApplied = "PFS",
        merCalculationScope = "FullAllowedAmount", fallbackFeeScheduleApplied = (string?)null, isActive = true,
        state, placeOfService, multiplierPct
    };

    [Fact]
    public async Task BundlingReductionRule_is_created_listed_updated_fetched_and_deleted()
    {
        // The primary code is sent padded with spaces; the list below expects "11042", so create
        // is expected to trim it.
        var id = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateBundlingReductionRuleCommand", new
        {
            primaryCptCode = " 11042 ", secondaryCptCode = "97597", reductionFactor = 0.5m, modifier59Override = true,
            ruleType = "Reduction", ruleName = "Debridement"
        }));
        // A second rule with a different primary code, so the primary-code filter below must
        // exclude it to give a count of 1.
        await _api.PostAsync("CreateBundlingReductionRuleCommand",
            new { primaryCptCode = "29881", secondaryCptCode = "29877", reductionFactor = 0m, ruleType = "Bundled" });

        var list = await ReadAsync("GetBundlingReductionRulesQuery", new { primaryCptCode = "11042" });
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        Assert.Equal("11042", list.GetProperty("items")[0].GetProperty("primaryCptCode").GetString());

        // The update changes the secondary code and factor, sends a name of blank spaces and
        // deactivates the rule.
        var update = await _api.PostAsync("UpdateBundlingReductionRuleCommand", new
        {
            id, primaryCptCode = "11042", secondaryCptCode = "97598", reductionFactor = 0.25m, modifier59Override = false,
            ruleType = "Reduction", ruleName = "  ", isActive = false
        });
        // The response body is the assertion message, so a failed update shows the server's error
        // text.
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());

        var got = await ReadAsync("GetBundlingReductionRuleByIdQuery", new { id });
        Assert.Equal("97598", got.GetProperty("secondaryCptCode").GetString());
        // A name of only spaces is expected to come back as null, not as an empty string.
        Assert.Equal(JsonValueKind.Null, got.GetProperty("ruleName").ValueKind);
        Assert.False(got.GetProperty("isActive").GetBoolean());
        // updatedAt is expected to be set once the row has been updated.
        Assert.NotEqual(JsonValueKind.Null, got.GetProperty("updatedAt").ValueKind);

        Assert.Equal(HttpStatusCode.OK, await StatusAsync("DeleteBundlingReductionRuleCommand", new { id }));
        // Reading the deleted id must answer 404, which shows the delete removed the row rather
        // than only deactivating it.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync("GetBundlingReductionRuleByIdQuery", new { id }));
    }

    [Fact]
    public async Task BundlingReductionRule_rules_searches_and_missing_rows()
    {
        // One body carries several faults at once: an empty primary code, a 21-character secondary
        // code, a numeric rule type and an end date before the start date. Only the overall 400 is
        // checked.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync("CreateBundlingReductionRuleCommand", new
        {
            primaryCptCode = "", secondaryCptCode = new string('9', 21), reductionFactor = 1m, ruleType = 9,
            effectiveStartDate = "2025-02-01", effectiveEndDate = "2025-01-31"
        }));
        // An end equal to the start is one day, not an error.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync("CreateBundlingReductionRuleCommand", new
        {
            primaryCptCode = "64483", secondaryCptCode = "64484", reductionFactor = 1m, ruleType = "Bundled",
            effectiveStartDate = "2025-02-01", effectiveEndDate = "2025-02-01"
        }));

        // A rule-type search that names no type finds nothing; the open search matches type names too.
        Assert.Equal(0, (await ReadAsync("GetBundlingReductionRulesQuery", new { search = "64483", searchField = "ruleType" }))
            .GetProperty("totalCount").GetInt32());
        // "bundled" in lower case matches the rule type "Bundled", and "6448" matches "64483", so
        // both filters are expected to match part of a value.
        Assert.Equal(1, (await ReadAsync("GetBundlingReductionRulesQuery", new { search = "bundled", primaryCptCode = "6448" }))
            .GetProperty("totalCount").GetInt32());

        // The created-to day counts whole; a created-from day after today excludes today's rows.
        var today = DateTime.UtcNow.Date;
        // filterCreatedTo is today at midnight UTC, yet a row created later today still counts, so
        // the whole end day is included.
        Assert.Equal(1, (await ReadAsync("GetBundlingReductionRulesQuery", new { primaryCptCode = "64483", filterCreatedTo = today }))
            .GetProperty("totalCount").GetInt32());
        // A created-from date of tomorrow must leave out rows created today.
        Assert.Equal(0, (await ReadAsync("GetBundlingReductionRulesQuery", new { primaryCptCode = "64483", filterCreatedFrom = today.AddDays(1) }))
            .GetProperty("totalCount").GetInt32());

        // An empty id is refused as invalid (400), while a well-formed unknown id reaches the
        // lookup and answers 404.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync("DeleteBundlingReductionRuleCommand", new { id = Guid.Empty }));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync("DeleteBundlingReductionRuleCommand", new { id = Guid.NewGuid() }));
        // A valid body for an id that does not exist answers 404 rather than creating the row.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync("UpdateBundlingReductionRuleCommand", new
        {
            id = Guid.NewGuid(), primaryCptCode = "1", secondaryCptCode = "2", reductionFactor = 1m, ruleType = "Bundled", ruleName = "x"
        }));
    }

    [Fact]
    public async Task ProcedureGroupingRule_is_created_listed_updated_fetched_and_deleted()
    {
        // The CPT/HCPCS code is padded; the list below expects it trimmed to "29881".
        var id = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateProcedureGroupingRuleCommand",
            new { groupCode = "ARTHRO", groupName = "Knee arthroscopy", cptHcpcsCode = " 29881 ", sortOrder = 1 }));
        await _api.PostAsync("CreateProcedureGroupingRuleCommand",
            new { groupCode = "EM", groupName = "Office visits", cptHcpcsCode = "99213" });

        // Searching the groupName field for "arthroscopy" must find only the row whose name
        // contains it, not the EM row.
        var list = await ReadAsync("GetProcedureGroupingRulesQuery", new { search = "arthroscopy", searchField = "groupName" });
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        Assert.Equal("29881", list.GetProperty("items")[0].GetProperty("cptHcpcsCode").GetString());

        // The update changes the name, code and sort order and deactivates the row; all three
        // changes are read back below.
        var update = await _api.PostAsync("UpdateProcedureGroupingRuleCommand", new
        {
            id, groupCode = "ARTHRO", groupName = "Knee scope", cptHcpcsCode = "29880", sortOrder = 2, isActive = false
        });
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());

        var got = await ReadAsync("GetProcedureGroupingRuleByIdQuery", new { id });
        Assert.Equal("Knee scope", got.GetProperty("groupName").GetString());
        Assert.Equal(2, got.GetProperty("sortOrder").GetInt32());
        Assert.False(got.GetProperty("isActive").GetBoolean());

        Assert.Equal(HttpStatusCode.OK, await StatusAsync("DeleteProcedureGroupingRuleCommand", new { id }));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync("GetProcedureGroupingRuleByIdQuery", new { id }));
    }

    [Fact]
    public async Task ProcedureGroupingRule_rules_and_missing_rows()
    {
        // An empty group name, a null code and a negative sort order together must be refused.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync("CreateProcedureGroupingRuleCommand",
            new { groupCode = "G", groupName = "", cptHcpcsCode = (string?)null, sortOrder = -1 }));
        // The id is unknown, yet the answer is 400, not 404, so validation of the dates runs
        // before the row is looked up.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync("UpdateProcedureGroupingRuleCommand", new
        {
            id = Guid.NewGuid(), groupCode = "G", groupName = "N", cptHcpcsCode = "1", sortOrder = 0,
            effectiveStartDate = "2025-02-01", effectiveEndDate = "2025-01-31", isActive = true
        }));
        // The same unknown id with valid fields answers 404, which isolates the date rule as the
        // cause of the 400 above.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync("UpdateProcedureGroupingRuleCommand",
            new { id = Guid.NewGuid(), groupCode = "G", groupName = "N", cptHcpcsCode = "1", sortOrder = 0, isActive = true }));
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync("DeleteProcedureGroupingRuleCommand", new { id = Guid.Empty }));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync("DeleteProcedureGroupingRuleCommand", new { id = Guid.NewGuid() }));

        // The list's column filters narrow together with the other filters.
        await _api.PostAsync("CreateProcedureGroupingRuleCommand",
            new { groupCode = "INJ", groupName = "Injections", cptHcpcsCode = "96372", isActive = false });
        // The inactive INJ row matches when the group-code filter and isActive false are combined.
        Assert.Equal(1, (await ReadAsync("GetProcedureGroupingRulesQuery", new { filterGroupCode = "INJ", isActive = false }))
            .GetProperty("totalCount").GetInt32());
        // With isActive true the same group-code filter finds nothing, showing the filters are
        // ANDed.
        Assert.Equal(0, (await ReadAsync("GetProcedureGroupingRulesQuery", new { filterGroupCode = "INJ", isActive = true }))
            .GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task ApplicabilityRule_is_created_listed_updated_fetched_and_deleted()
    {
        // The state is sent padded and the place of service as blank spaces; the list below
        // expects "NJ" and null.
        var id = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateApplicabilityRuleCommand",
            Applicability(state: " NJ ", placeOfService: "  ", multiplierPct: 1.5m)));
        // An attorney-responsible rule with no responsible plan type, so the Medicare plan-type
        // search below matches only the first rule.
        await _api.PostAsync("CreateApplicabilityRuleCommand", Applicability(responsible: "Attorney", primary: "Insurance",
            responsiblePlanType: null, primaryPlanType: "Commercial", displayName: "Attorney lien"));

        var list = await ReadAsync("GetApplicabilityRulesQuery", new { search = "Medicare", searchField = "responsiblePlanType" });
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        var item = list.GetProperty("items")[0];
        Assert.Equal("NJ", item.GetProperty("state").GetString());
        Assert.Equal(JsonValueKind.Null, item.GetProperty("placeOfService").ValueKind);

        // The update body omits state and multiplier, and the read-back expects both cleared to
        // null, so an update replaces the row's values rather than merging them.
        var update = await _api.PostAsync("UpdateApplicabilityRuleCommand",
            Applicability(id, displayName: "Medicare in network", multiplierPct: null));
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());

        var got = await ReadAsync("GetApplicabilityRuleByIdQuery", new { id });
        Assert.Equal("Medicare in network", got.GetProperty("displayName").GetString());
        Assert.Equal(JsonValueKind.Null, got.GetProperty("state").ValueKind);
        Assert.Equal(JsonValueKind.Null, got.GetProperty("multiplierPct").ValueKind);

        Assert.Equal(HttpStatusCode.OK, await StatusAsync("DeleteApplicabilityRuleCommand", new { id }));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync("GetApplicabilityRuleByIdQuery", new { id }));
    }

    [Fact]
    public async Task ApplicabilityRule_rules_follow_the_payer_and_missing_rows()
    {
        // Posts a create that must fail with 400 and returns the names of the fields under
        // "errors" in the problem body. The names are sorted so the comparisons do not depend on
        // the order the server lists them.
        async Task<string[]> ErrorsAsync(object body)
        {
            var response = await _api.PostAsync("CreateApplicabilityRuleCommand", body);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            using var problem = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            return problem.RootElement.GetProperty("errors").EnumerateObject().Select(e => e.Name).Order().ToArray();
        }

        // With an insurance responsible payer, leaving out the responsible plan type is the only
        // error.
        Assert.Equal(new[] { "ResponsiblePlanType" }, await ErrorsAsync(Applicability(responsiblePlanType: null)));
        // For an attorney, a missing responsible plan type is not an error. The default empty
        // primary payer type is the one reported.
        Assert.Equal(new[] { "PrimaryPayerEntityType" },
            await ErrorsAsync(Applicability(responsible: "Attorney", responsiblePlanType: null)));
        // An attorney with an insurance primary payer needs a primary plan type. A multiplier of 0
        // is refused as well, and both errors come back together.
        Assert.Equal(new[] { "MultiplierPct", "PrimaryPlanType" },
            await ErrorsAsync(Applicability(responsible: "Attorney", primary: "Insurance", multiplierPct: 0m)));
        // A plan type is not needed when the attorney's primary payer is not an insurer.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync("CreateApplicabilityRuleCommand",
            Applicability(responsible: "Attorney", primary: "Employer", responsiblePlanType: null, displayName: "Employer primary")));
        // Other responsible payers may leave the primary payer entity type out, on create and on update.
        var withoutPrimary = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateApplicabilityRuleCommand",
            Applicability(primary: null, displayName: "No primary")));
        // The row created without a primary payer type can also be updated without one.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync("UpdateApplicabilityRuleCommand", Applicability(withoutPrimary, primary: null)));

        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync("DeleteApplicabilityRuleCommand", new { id = Guid.Empty }));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync("DeleteApplicabilityRuleCommand", new { id = Guid.NewGuid() }));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync("UpdateApplicabilityRuleCommand", Applicability(Guid.NewGuid())));
    }
}

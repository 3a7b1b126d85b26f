/*
 * Integration tests for plan participations of four kinds (Entity, Facility, GroupProvider and
 * RenderingProvider), which run the same scenarios through kind-specific commands and queries.
 * SetUpAsync creates a fresh organization-scoped set of records: a payer, a plan, an entity, a
 * provider linked to that entity, and a facility under it. The Setup record carries their ids.
 * Participation turns a Setup and a kind into a request body, and PostAsync composes the request
 * name from the kind and an action. The tests cover the full life cycle, the overlap and existence
 * rules, the plan deletion impact, and what survives when a payer becomes an employer.
 */
using System.Net;
using System.Text.Json;

namespace MeldaLix.Tests;

[Collection(ApiCollection.Name)]
public class PlanParticipationTests
{
    /// <summary>
    /// Gateway for every request these tests send.
    /// </summary>
    private readonly ApiFactory _api;

    public PlanParticipationTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Ids of one setup. Being a record, it lets a test swap one id with `with`, as at 413.
    /// </summary>
    private record Setup(Guid OrganizationId, Guid PayerId, Guid PlanId, Guid EntityId, Guid ProviderId, Guid FacilityId)
    {
        /// <summary>The participant of each kind of participation, under the name its requests take.</summary>
        public (string Key, Guid Id) Owner(string kind) => kind switch
        {
            "Entity" => ("entityId", EntityId),
            "Facility" => ("facilityId", FacilityId),
            _ => ("entityProviderId", ProviderId)
        };
    }

    /// <summary>
    /// Each call creates new records with GUID-unique names, so one test never sees another test's
    /// participations. The NPI is drawn from 1,000,000,000 up to, but not including, 9,999,999,999,
    /// so it always has ten digits.
    /// </summary>
    private async Task<Setup> SetUpAsync()
    {
        var organizationId = await PayerPlanTests.OrganizationIdAsync(_api);
        var payerId = await PayerPlanTests.CreatePayerAsync(_api, $"Participations {Guid.NewGuid():N}");
        var planId = await PayerPlanTests.CreatePlanAsync(_api, payerId, "Participation plan");
        var entityId = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityCommand", new
        {
            legalName = $"Entity {Guid.NewGuid():N}", groupNpi = "1234567890", taxId = "12-3456789", type = "Hospital",
            specialties = Array.Empty<string>(), organizationId
        }));
        var providerId = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityProviderCommand", new
        {
            entityIds = new[] { entityId }, providerName = $"Dr. {Guid.NewGuid():N}", npi = Random.Shared.NextInt64(1_000_000_000, 9_999_999_999).ToString(),
            credential = "MD", primarySpecialty = "FamilyPractice"
        }));
        var facilityId = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateFacilityCommand", new
        {
            organizationId, name = $"Facility {Guid.NewGuid():N}", facilityType = "Hospital", addressLine1 = "1 Main St", zipCode = "78701", entityId
        }));
        return new Setup(organizationId, payerId, planId, entityId, providerId, facilityId);
    }

    /// <summary>
    /// Body for a create (id null) or an update (id set). The kind chooses the owner key, and from
    /// and to are ISO date strings or null, where null means an open end.
    /// </summary>
    private static Dictionary<string, object?> Participation(Setup s, string kind, string? from, string? to, Guid? id = null,
        string status = "InNetwork")
    {
        var (key, owner) = s.Owner(kind);
        return new()
        {
            ["id"] = id, ["organizationId"] = s.OrganizationId, [key] = owner, ["payerId"] = s.PayerId, ["planId"] = s.PlanId,
            ["participationStatus"] = status, ["effectiveFrom"] = from, ["effectiveTo"] = to, ["source"] = "Credentialing",
            ["isActive"] = true
        };
    }

    /// <summary>
    /// The request name is built from the action and kind. For example, "Create" with "Entity"
    /// gives CreateEntityPlanParticipationCommand, and "Get" gives the plural
    /// GetEntityPlanParticipationsQuery. Detail queries are named directly at 349.
    /// </summary>
    private Task<HttpResponseMessage> PostAsync(string kind, string action, object body) =>
        _api.PostAsync($"{action}{kind}PlanParticipation{(action == "Get" ? "s" : "")}{(action.StartsWith("Get") ? "Query" : "Command")}", body);

    [Theory]
    [InlineData("Entity")]
    [InlineData("Facility")]
    [InlineData("GroupProvider")]
    [InlineData("RenderingProvider")]
    public async Task Participation_is_created_listed_fetched_updated_and_deleted(string kind)
    {
        var s = await SetUpAsync();
        var (key, owner) = s.Owner(kind);
        var id = await ApiFactory.ReadAsync<Guid>(await PostAsync(kind, "Create", Participation(s, kind, "2024-01-01", null)));

        // The update moves both dates and changes the status, and the list and detail below check
        // those new values.
        var update = await PostAsync(kind, "Update", Participation(s, kind, "2024-02-01", "2024-12-31", id, "OutOfNetwork"));
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());

        // Filtering by owner, the new status and a plan-name search must narrow the list to
        // exactly the updated row.
        var list = await ApiFactory.ReadAsync<JsonElement>(await PostAsync(kind, "Get", new Dictionary<string, object?>
        {
            [key] = owner, ["filterParticipationStatus"] = "OutOfNetwork", ["search"] = "Participation plan", ["searchField"] = "plan"
        }));
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        var row = list.GetProperty("items")[0];
        Assert.Equal(id, row.GetProperty("id").GetGuid());
        Assert.Equal("Participation plan", row.GetProperty("planName").GetString());
        // The kinds that search their active flag find an active row by the word "active".
        if (kind != "RenderingProvider")
            Assert.Equal(1, (await ApiFactory.ReadAsync<JsonElement>(await PostAsync(kind, "Get", new Dictionary<string, object?>
            {
                [key] = owner, ["search"] = "active", ["searchField"] = "status"
            }))).GetProperty("totalCount").GetInt32());

        // The detail reads effectiveTo as a DateTime, so the sent "2024-12-31" compares equal to
        // midnight on that day.
        var detail = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync($"Get{kind}PlanParticipationDetailQuery", new { id }));
        Assert.Equal("OutOfNetwork", detail.GetProperty("participationStatus").GetString());
        Assert.Equal(new DateTime(2024, 12, 31), detail.GetProperty("effectiveTo").GetDateTime());
        Assert.StartsWith("Participations ", detail.GetProperty("payerName").GetString());

        Assert.Equal(HttpStatusCode.OK, (await PostAsync(kind, "Delete", new { id })).StatusCode);
        // Deleting the same row a second time answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await PostAsync(kind, "Delete", new { id })).StatusCode);
    }

    [Theory]
    [InlineData("Entity")]
    [InlineData("Facility")]
    [InlineData("GroupProvider")]
    [InlineData("RenderingProvider")]
    public async Task Participation_dates_may_not_overlap_and_its_references_must_exist(string kind)
    {
        var s = await SetUpAsync();
        // The first period runs from 2024-01-01 to 2024-06-30, both days included.
        var first = await ApiFactory.ReadAsync<Guid>(await PostAsync(kind, "Create", Participation(s, kind, "2024-01-01", "2024-06-30")));

        // Both ends count, so a period starting on the last day overlaps; one starting the next day does not.
        var overlap = await PostAsync(kind, "Create", Participation(s, kind, "2024-06-30", null));
        Assert.Equal(HttpStatusCode.BadRequest, overlap.StatusCode);
        Assert.Contains("overlapping effective dates", await overlap.Content.ReadAsStringAsync());
        // Starting 2024-07-01 is the first day that does not overlap, and this period stays
        // open-ended.
        var second = await ApiFactory.ReadAsync<Guid>(await PostAsync(kind, "Create", Participation(s, kind, "2024-07-01", null)));

        // Moving the second period's start back to 2024-06-01 would overlap the first, so the
        // update is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync(kind, "Update", Participation(s, kind, "2024-06-01", null, second))).StatusCode);
        // Resending the first row's own dates succeeds, so a row being updated is not checked
        // against itself.
        Assert.Equal(HttpStatusCode.OK, (await PostAsync(kind, "Update", Participation(s, kind, "2024-01-01", "2024-06-30", first))).StatusCode);
        // A start date after the end date is rejected with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync(kind, "Create", Participation(s, kind, "2025-02-01", "2025-01-01"))).StatusCode);

        var unknownPlan = Participation(s, kind, "2030-01-01", null);
        unknownPlan["planId"] = Guid.NewGuid();
        // An unknown plan, an unknown owner and an unknown participation id on update each answer
        // NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await PostAsync(kind, "Create", unknownPlan)).StatusCode);
        var unknownOwner = Participation(s, kind, "2030-01-01", null);
        unknownOwner[s.Owner(kind).Key] = Guid.NewGuid();
        Assert.Equal(HttpStatusCode.NotFound, (await PostAsync(kind, "Create", unknownOwner)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await PostAsync(kind, "Update", Participation(s, kind, null, null, Guid.NewGuid()))).StatusCode);
    }

    [Fact]
    public async Task Plan_deletion_impact_lists_the_provider_participations_that_block_deleting_the_payer()
    {
        var s = await SetUpAsync();
        var second = await PayerPlanTests.CreatePlanAsync(_api, s.PayerId, "Another plan");
        // The rendering, group and entity participations go on the first plan, and one more group
        // participation goes on "Another plan".
        await ApiFactory.ReadAsync<Guid>(await PostAsync("RenderingProvider", "Create", Participation(s, "RenderingProvider", null, null)));
        await ApiFactory.ReadAsync<Guid>(await PostAsync("GroupProvider", "Create", Participation(s, "GroupProvider", null, null)));
        var onSecond = Participation(s, "GroupProvider", null, null);
        onSecond["planId"] = second;
        await ApiFactory.ReadAsync<Guid>(await PostAsync("GroupProvider", "Create", onSecond));
        await ApiFactory.ReadAsync<Guid>(await PostAsync("Entity", "Create", Participation(s, "Entity", null, null)));

        var impact = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetPayerPlanDeletionImpactQuery", new { payerId = s.PayerId }));
        var plans = impact.GetProperty("plans");
        // The impact lists plans by name, so "Another plan" comes first, and each plan carries its
        // rendering and group participations. For example, "Another plan" has 0 rendering and 1
        // group participation, and "Participation plan" has 1 rendering participation. The entity
        // participation appears nowhere.
        Assert.Equal(new[] { "Another plan", "Participation plan" }, plans.EnumerateArray().Select(p => p.GetProperty("planName").GetString()));
        Assert.Equal(0, plans[0].GetProperty("renderingParticipations").GetArrayLength());
        Assert.Equal(1, plans[0].GetProperty("groupParticipations").GetArrayLength());
        Assert.Equal(1, plans[1].GetProperty("renderingParticipations").GetArrayLength());
        Assert.StartsWith("Dr. ", plans[1].GetProperty("groupParticipations")[0].GetProperty("providerName").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetPayerPlanDeletionImpactQuery", new { payerId = Guid.NewGuid() })).StatusCode);

        var delete = await _api.PostAsync("DeletePayerCommand", new { id = s.PayerId });
        Assert.Equal(HttpStatusCode.Conflict, delete.StatusCode);
        // The Conflict message counts 2 plans, 2 group and 1 rendering participations. The entity
        // participation is not counted.
        Assert.Contains("2 linked plan(s), 2 group provider participation(s), 1 rendering provider participation(s)", await delete.Content.ReadAsStringAsync());

        // A payer named only by an entity participation is kept by the database itself.
        var onlyEntity = Participation(s with { PayerId = await PayerPlanTests.CreatePayerAsync(_api, $"Kept {Guid.NewGuid():N}") }, "Entity", null, null);
        // An entity participation may have no plan at all.
        onlyEntity["planId"] = null;
        await ApiFactory.ReadAsync<Guid>(await PostAsync("Entity", "Create", onlyEntity));
        var kept = await _api.PostAsync("DeletePayerCommand", new { id = onlyEntity["payerId"] });
        Assert.Equal(HttpStatusCode.Conflict, kept.StatusCode);
        // With no plans or provider participations to report, the refusal carries the generic
        // "still referenced by related records" message instead of counts.
        Assert.Contains("still referenced by related records", await kept.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Payer_turned_employer_keeps_its_entity_and_facility_participations_without_a_plan()
    {
        var s = await SetUpAsync();
        var second = await PayerPlanTests.CreatePlanAsync(_api, s.PayerId, "Another plan");
        foreach (var kind in new[] { "Entity", "Facility", "GroupProvider", "RenderingProvider" })
        {
            var body = Participation(s, kind, null, null);
            // The facility participation uses the second plan and the other kinds use the first,
            // so both plans are linked before the change to Employer.
            body["planId"] = kind == "Facility" ? second : s.PlanId;
            await ApiFactory.ReadAsync<Guid>(await PostAsync(kind, "Create", body));
        }

        var update = await _api.PostAsync("UpdatePayerCommand", new
        {
            id = s.PayerId, payerName = $"Employer {Guid.NewGuid():N}", entityType = "Employer", status = "Active", organizationId = s.OrganizationId
        });
        // The change to Employer succeeds even with participations in place, and afterwards the
        // payer has no linked plans.
        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        var payer = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetPayerDetailQuery", new { id = s.PayerId }));
        Assert.Equal("Employer", payer.GetProperty("entityType").GetString());
        Assert.Equal(0, payer.GetProperty("linkedPlans").GetArrayLength());
        // Each entity and facility participation remains, still tied to the payer but with its
        // plan cleared to null.
        foreach (var kind in new[] { "Entity", "Facility" })
        {
            var (key, owner) = s.Owner(kind);
            var row = (await ApiFactory.ReadAsync<JsonElement>(await PostAsync(kind, "Get", new Dictionary<string, object?> { [key] = owner })))
                .GetProperty("items").EnumerateArray().Single();
            Assert.Equal(s.PayerId, row.GetProperty("payerId").GetGuid());
            Assert.Equal(JsonValueKind.Null, row.GetProperty("planId").ValueKind);
        }
    }
}

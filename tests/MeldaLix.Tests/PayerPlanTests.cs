/*
 * Integration tests that drive the payer and plan API through named commands and queries posted
 * via the injected ApiFactory, then check status codes and JSON bodies. Covered are payer creation
 * with contacts, listing, updating and deleting, name uniqueness, the rules a plan follows under
 * insurance and non-insurance payers, deletion blocked by linked plans, isolation between
 * organizations, and the fixed lookup lists. The static helpers OrganizationIdAsync,
 * CreatePayerAsync and CreatePlanAsync are also called from PlanParticipationTests. Every test
 * builds its records with a GUID in the name, so filters and uniqueness checks only ever match
 * that test's data even though the database is shared.
 */
using System.Net;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace MeldaLix.Tests;

/// <summary>
/// xUnit runs the tests of one collection one after another, so these tests and the participation
/// tests, which carry the same collection attribute, do not interleave.
/// </summary>
[Collection(ApiCollection.Name)]
public class PayerPlanTests
{
    /// <summary>
    /// Gateway for every request these tests send and for direct database access.
    /// </summary>
    private readonly ApiFactory _api;

    public PayerPlanTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Posts the named request and reads the body as a JsonElement, so assertions can walk any
    /// response shape by property name.
    /// </summary>
    private async Task<JsonElement> ReadAsync(string name, object body) =>
        await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync(name, body));

    /// <summary>The organization of the signed-in SuperAdmin.</summary>
    public static Task<Guid> OrganizationIdAsync(ApiFactory api)
    {
        // The signed-in SuperAdmin is found as the user whose email matches FirstUser:Email in
        // configuration. SingleAsync throws if no user or several users have that email, and
        // .Value throws if the user has no organization.
        var email = api.Services.GetRequiredService<IConfiguration>()["FirstUser:Email"];
        return api.WithDbAsync(async db => (await db.Users.SingleAsync(u => u.Email == email)).OrganizationId!.Value);
    }

    /// <summary>
    /// Creates an insurance payer by default with one address, one email and two phone numbers, one
    /// of them blank, and returns its id. Passing "Attorney" or "Employer" as entityType gives a
    /// non-insurance payer, which the plan rules below depend on.
    /// </summary>
    public static async Task<Guid> CreatePayerAsync(ApiFactory api, string name, string entityType = "Insurance")
    {
        var organizationId = await OrganizationIdAsync(api);
        return await ApiFactory.ReadAsync<Guid>(await api.PostAsync("CreatePayerCommand", new
        {
            payerName = name, aliases = "alias", entityType, insuranceSubCategory = "Commercial", organizationId,
            addresses = new[] { new { addressLine1 = "1 Main St", city = "Austin", state = "TX", zip = "78701", label = "HQ" } },
            phoneNumbers = new[] { new { phoneNumber = "555-0100", label = "Claims" }, new { phoneNumber = " ", label = "blank" } },
            emails = new[] { new { emailAddress = "claims@payer.test", label = "Claims" } }
        }));
    }

    /// <summary>
    /// Resolves the organization, then posts the standard plan body from Plan and returns the new
    /// plan id.
    /// </summary>
    public static async Task<Guid> CreatePlanAsync(ApiFactory api, Guid payerId, string name) =>
        await ApiFactory.ReadAsync<Guid>(await api.PostAsync("CreatePlanCommand", Plan(payerId, await OrganizationIdAsync(api), name)));

    /// <summary>
    /// A dictionary rather than an anonymous object, so tests can overwrite single fields such as
    /// planCategory or nsaCategory, or set planId to null, before posting. A null id makes a create
    /// body, and a given id makes an update body.
    /// </summary>
    private static Dictionary<string, object?> Plan(Guid payerId, Guid organizationId, string name, Guid? id = null) => new()
    {
        ["id"] = id, ["payerId"] = payerId, ["organizationId"] = organizationId, ["planName"] = name, ["state"] = "TX",
        ["planIdPrefix"] = "PFX", ["planCategory"] = "Commercial", ["planType"] = "PPO", ["planProduct"] = "Group",
        ["planFunding"] = "SelfFunded", ["oonBenefits"] = true, ["nsaEligible"] = true, ["nsaCategory"] = "Federal",
        ["status"] = "Active"
    };

    [Fact]
    public async Task Payer_is_created_with_contacts_listed_updated_and_deleted()
    {
        var name = $"Payer {Guid.NewGuid():N}";
        var id = await CreatePayerAsync(_api, name);
        var organizationId = await OrganizationIdAsync(_api);

        // The name filter with a GUID-unique name narrows the list to exactly this payer, so
        // totalCount must be 1. The organization name shows that the list joins the organization
        // in.
        var list = await ReadAsync("GetPayersQuery", new { filterPayerName = name });
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        Assert.Equal(organizationId, list.GetProperty("items")[0].GetProperty("organizationId").GetGuid());
        Assert.NotNull(list.GetProperty("items")[0].GetProperty("organizationName").GetString());

        // The plan starts under a second payer, so planIdsToAdd in the update has to move it onto
        // this payer, which linkedPlans then confirms.
        var plan = await CreatePlanAsync(_api, await CreatePayerAsync(_api, $"Other {Guid.NewGuid():N}"), "Moved plan");
        // The update sends no addresses or phone numbers, and it sends a new email whose label is
        // null, which must be accepted.
        var update = await _api.PostAsync("UpdatePayerCommand", new
        {
            id, payerName = name + " Co", aliases = "a2", entityType = "Insurance", insuranceSubCategory = "Medicare",
            status = "Inactive", organizationId, planIdsToAdd = new[] { plan },
            emails = new[] { new { emailAddress = "new@payer.test", label = (string?)null } }
        });
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());

        var detail = await ReadAsync("GetPayerDetailQuery", new { id });
        Assert.Equal(name + " Co", detail.GetProperty("payerName").GetString());
        Assert.Equal("Inactive", detail.GetProperty("status").GetString());
        // Contact lists left out of the update keep what is stored.
        Assert.Equal("1 Main St", detail.GetProperty("addresses")[0].GetProperty("addressLine1").GetString());
        // The create sent two phone numbers, one of them blank. A single stored number shows the
        // blank one was dropped and that leaving the list out of the update kept it.
        Assert.Equal(1, detail.GetProperty("phoneNumbers").GetArrayLength());
        Assert.Equal("new@payer.test", detail.GetProperty("emails")[0].GetProperty("emailAddress").GetString());
        Assert.Equal(plan, detail.GetProperty("linkedPlans")[0].GetProperty("id").GetGuid());

        // Unlinking the plan first matters, because a payer with linked plans is refused deletion
        // with Conflict, as the blocking test below shows.
        var unlink = await _api.PostAsync("UpdatePayerCommand", new
        {
            id, payerName = name, entityType = "Insurance", status = "Active", organizationId, planIdsToRemove = new[] { plan }
        });
        Assert.True(unlink.IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("DeletePayerCommand", new { id })).StatusCode);
        // Once the payer is deleted, its detail query answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetPayerDetailQuery", new { id })).StatusCode);
    }

    [Fact]
    public async Task Payer_names_are_unique_in_the_organization_after_trimming()
    {
        var name = $"Unique {Guid.NewGuid():N}";
        var id = await CreatePayerAsync(_api, name);
        // A second payer with a different name, used later as the target of a rename that
        // collides.
        var other = await CreatePayerAsync(_api, name + " 2");

        // The existing name wrapped in spaces still collides, so names are trimmed before the
        // uniqueness check. For example, "  Unique x " compares equal to "Unique x".
        var duplicate = await _api.PostAsync("CreatePayerCommand", new
        {
            payerName = $"  {name} ", aliases = "", entityType = "Other", organizationId = await OrganizationIdAsync(_api)
        });
        Assert.Equal(HttpStatusCode.BadRequest, duplicate.StatusCode);
        Assert.Contains("already exists", await duplicate.Content.ReadAsStringAsync());

        // Renaming another payer onto a taken name is refused in the same way as creating one.
        var rename = await _api.PostAsync("UpdatePayerCommand", new
        {
            id = other, payerName = name, entityType = "Insurance", status = "Active", organizationId = await OrganizationIdAsync(_api)
        });
        Assert.Equal(HttpStatusCode.BadRequest, rename.StatusCode);

        // An organization id that does not exist yields NotFound, not a validation error.
        var unknownOrganization = await _api.PostAsync("CreatePayerCommand", new
        {
            payerName = name + " 3", aliases = "", entityType = "Other", organizationId = Guid.NewGuid()
        });
        Assert.Equal(HttpStatusCode.NotFound, unknownOrganization.StatusCode);
        // The refused requests left the original payer in place.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("GetPayerDetailQuery", new { id })).StatusCode);
    }

    [Fact]
    public async Task Plan_is_created_listed_fetched_and_updated()
    {
        var payerId = await CreatePayerAsync(_api, $"Plans {Guid.NewGuid():N}");
        var organizationId = await OrganizationIdAsync(_api);
        // The name is sent with surrounding spaces, and the list at 129 returns it trimmed to
        // "Gold PPO".
        var id = await CreatePlanAsync(_api, payerId, " Gold PPO ");

        // The lower-case search "gold" on the planName field finds "Gold PPO", so this search
        // ignores case.
        var list = await ReadAsync("GetPlansQuery", new { payerId, search = "gold", searchField = "planName" });
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        Assert.Equal("Gold PPO", list.GetProperty("items")[0].GetProperty("planName").GetString());

        // Passing the id turns the standard body into an update body. Only category, NSA
        // eligibility and status are changed from it.
        var body = Plan(payerId, organizationId, "Silver HMO", id);
        body["planCategory"] = "Medicare";
        body["nsaEligible"] = false;
        body["status"] = "Inactive";
        var update = await _api.PostAsync("UpdatePlanCommand", body);
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());

        var detail = await ReadAsync("GetPlanDetailQuery", new { id });
        Assert.Equal("Silver HMO", detail.GetProperty("planName").GetString());
        Assert.Equal("Medicare", detail.GetProperty("planCategory").GetString());
        // The body still sent SelfFunded funding and oonBenefits true, yet the stored plan shows
        // NotApplicable and false. Setting the category to Medicare changes these fields on the
        // server side.
        Assert.Equal("NotApplicable", detail.GetProperty("planFunding").GetString());
        Assert.False(detail.GetProperty("oonBenefits").GetBoolean());
        Assert.Equal("Inactive", detail.GetProperty("status").GetString());
        Assert.True(detail.GetProperty("providerParticipationApplicable").GetBoolean());
    }

    [Fact]
    public async Task Plan_rules_missing_payer_nsa_category_and_non_insurance_payers()
    {
        var organizationId = await OrganizationIdAsync(_api);
        // A random payer id makes plan creation fail with NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("CreatePlanCommand", Plan(Guid.NewGuid(), organizationId, "Orphan"))).StatusCode);

        var payerId = await CreatePayerAsync(_api, $"Nsa {Guid.NewGuid():N}");
        var noCategory = Plan(payerId, organizationId, "No NSA category");
        // The standard body is NSA-eligible, so setting its category to NotApplicable must be
        // rejected with BadRequest.
        noCategory["nsaCategory"] = "NotApplicable";
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("CreatePlanCommand", noCategory)).StatusCode);

        // A plan under a non-insurance payer keeps none of the insurance fields, on create and on update.
        var attorney = await CreatePayerAsync(_api, $"Attorney {Guid.NewGuid():N}", "Attorney");
        // The body sent Commercial and PPO, but the payer is an Attorney, so both come back as
        // NotApplicable.
        var id = await CreatePlanAsync(_api, attorney, "Attorney plan");
        var created = await ReadAsync("GetPlanDetailQuery", new { id });
        Assert.Equal("NotApplicable", created.GetProperty("planCategory").GetString());
        Assert.Equal("NotApplicable", created.GetProperty("planType").GetString());
        var update = await _api.PostAsync("UpdatePlanCommand", Plan(attorney, organizationId, "Attorney plan", id));
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());
        var updated = await ReadAsync("GetPlanDetailQuery", new { id });
        // Comparing the four fields as one sequence reports every mismatch in a single assertion.
        Assert.Equal(
            new[] { "NotApplicable", "NotApplicable", "NotApplicable", "NotApplicable" },
            new[] { "planCategory", "planType", "planProduct", "planFunding" }.Select(p => updated.GetProperty(p).GetString()));
    }

    [Fact]
    public async Task Payer_with_plans_is_not_deleted_and_turning_it_non_insurance_drops_its_plans()
    {
        var organizationId = await OrganizationIdAsync(_api);
        var name = $"Blocked {Guid.NewGuid():N}";
        var id = await CreatePayerAsync(_api, name);
        var plan = await CreatePlanAsync(_api, id, "Blocking plan");

        // With one plan linked, deletion is refused with Conflict, and the message counts the
        // blocking plans, here "1 linked plan(s)".
        var delete = await _api.PostAsync("DeletePayerCommand", new { id });
        Assert.Equal(HttpStatusCode.Conflict, delete.StatusCode);
        Assert.Contains("1 linked plan(s)", await delete.Content.ReadAsStringAsync());

        // The change to Employer still sends an insurance sub-category. Afterwards the detail
        // shows it as null and the linked plan no longer exists, which is why the delete at 192
        // now succeeds.
        var update = await _api.PostAsync("UpdatePayerCommand", new
        {
            id, payerName = name, entityType = "Employer", insuranceSubCategory = "Commercial", status = "Active", organizationId
        });
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());
        var detail = await ReadAsync("GetPayerDetailQuery", new { id });
        Assert.Equal(JsonValueKind.Null, detail.GetProperty("insuranceSubCategory").ValueKind);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetPlanDetailQuery", new { id = plan })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("DeletePayerCommand", new { id })).StatusCode);
    }

    [Fact]
    public async Task Payers_and_plans_of_another_organization_are_out_of_reach()
    {
        var payerId = await CreatePayerAsync(_api, $"Private {Guid.NewGuid():N}");
        var planId = await CreatePlanAsync(_api, payerId, "Private plan");
        // Requests that pass `other` as the third argument are sent as a user of a second
        // organization, whose id is otherOrganizationId.
        var (other, otherOrganizationId) = await EntityTests.OrganizationUserAsync(_api);

        // Seen from the other organization, this organization's payer and plan are NotFound, and
        // its lists and lookups come back empty.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetPayerDetailQuery", new { id = payerId }, other)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetPlanDetailQuery", new { id = planId }, other)).StatusCode);
        Assert.Equal(0, (await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetPayersQuery", new { }, other))).GetProperty("totalCount").GetInt32());
        Assert.Empty((await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetPlansLookupQuery", new { }, other))).EnumerateArray());

        // A payer naming another organization's plan is refused whole, so its name stays free.
        var theirPayer = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreatePayerCommand",
            new { payerName = "Theirs", entityType = "Insurance", organizationId = otherOrganizationId }, other));
        var theirPlan = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreatePlanCommand", Plan(theirPayer, otherOrganizationId, "Their plan"), other));
        var name = $"Taker {Guid.NewGuid():N}";
        var organizationId = await OrganizationIdAsync(_api);
        // The payer names a plan of the other organization in planIds, so creation is refused with
        // BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("CreatePayerCommand",
            new { payerName = name, entityType = "Insurance", organizationId, planIds = new[] { theirPlan } })).StatusCode);
        // The same name then succeeds, which shows the refused create saved nothing under that
        // name.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("CreatePayerCommand", new { payerName = name, entityType = "Insurance", organizationId })).StatusCode);
    }

    [Fact]
    public async Task Lookups_answer_with_payers_plans_and_the_fixed_lists()
    {
        var name = $"Lookup {Guid.NewGuid():N}";
        var payerId = await CreatePayerAsync(_api, name);
        var planId = await CreatePlanAsync(_api, payerId, "Lookup plan");

        var payers = await ReadAsync("GetPayersLookupQuery", new { organizationId = await OrganizationIdAsync(_api) });
        Assert.Contains(payers.EnumerateArray(), p => p.GetProperty("payerName").GetString() == name);
        var plans = await ReadAsync("GetPlansLookupQuery", new { payerId });
        Assert.Equal(planId, plans[0].GetProperty("id").GetGuid());
        // The lookup display name joins plan name, category and type with " - ". For example,
        // "Lookup plan", Commercial and PPO become "Lookup plan - Commercial - PPO".
        Assert.Equal("Lookup plan - Commercial - PPO", plans[0].GetProperty("displayName").GetString());

        // Each lookup query is mapped to its expected labels in order. Joining the labels with
        // commas compares both content and order in one assertion.
        var lists = new Dictionary<string, string>
        {
            ["GetPayerEntityTypesLookupQuery"] = "Insurance,Attorney,Employer,Other",
            ["GetPlanTypesLookupQuery"] = "HMO,PPO,EPO,POS,Traditional,Managed Care,Prime,Select,N/A",
            ["GetPlanCategoriesLookupQuery"] = "Commercial,Medicaid,Medicare,Motor Vehicle Accident,Railroad Medicare,Tricare,Workers' Compensation",
            ["GetPlanProductsLookupQuery"] = "Individual,Group,Part A (Hospital),Part B (Professional),Part C (Medicare Advantage),Part D (Prescription),CHAMPUS,CHAMPVA,N/A",
            ["GetPlanFundingLookupQuery"] = "Fully Insured,Self Funded,N/A",
            ["GetParticipationSourcesLookupQuery"] = "Credentialing,Entity Provided,Inferred / Assumed",
            ["GetParticipationStatusesLookupQuery"] = "In Network,Out-of-Network,Unknown / Not Verified",
            ["GetNsaCategoriesLookupQuery"] = "No,State,Federal"
        };
        foreach (var (query, labels) in lists)
        {
            var items = await ReadAsync(query, new { });
            Assert.Equal(labels, string.Join(",", items.EnumerateArray().Select(i => i.GetProperty("label").GetString())));
        }

        // The values are the ones the plan and participation requests take.
        var nsa = await ReadAsync("GetNsaCategoriesLookupQuery", new { });
        var body = Plan(payerId, await OrganizationIdAsync(_api), "By value");
        // The parsed integer is sent in place of the name "Federal", and the detail at 253 shows
        // "Federal". So plan requests accept the numeric value that the lookup returns.
        body["nsaCategory"] = int.Parse(nsa[2].GetProperty("value").GetString()!);
        var id = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreatePlanCommand", body));
        Assert.Equal("Federal", (await ReadAsync("GetPlanDetailQuery", new { id })).GetProperty("nsaCategory").GetString());
    }
}

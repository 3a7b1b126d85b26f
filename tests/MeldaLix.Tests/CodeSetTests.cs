/*
 * Tests the code-set endpoints: ICD, NDC, CPT/HCPCS, modifier, add-on code and financial modifier
 * rows. RoundTripAsync builds each endpoint name from the set name. Each round-trip fact supplies
 * only the bodies and the field it expects to change. Other tests cover paging over rows that
 * share a sort value, an add-on code with no short description, the seeded financial modifiers,
 * refused bodies and missing ids. All calls are posts through the shared ApiFactory.
 */
using System.Net;
using System.Text.Json;

namespace MeldaLix.Tests;

/// <summary>
/// Shares the ApiFactory fixture with the other test classes of the collection.
/// </summary>
[Collection(ApiCollection.Name)]
public class CodeSetTests
{
    private readonly ApiFactory _api;

    public CodeSetTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Create, find in the list, update, read back and delete one row of a code set; the read
    /// after the delete must answer 404.
    /// </summary>
    private async Task RoundTripAsync(string set, object create, object list, Func<Guid, object> update, string changedField, string changedValue)
    {
        // Endpoint names follow one pattern. For set "IcdCode" this calls CreateIcdCodeCommand,
        // GetIcdCodesQuery, UpdateIcdCodeCommand, GetIcdCodeByIdQuery and DeleteIcdCodeCommand.
        var id = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync($"Create{set}Command", create));

        // The list body must narrow the results to exactly the row just created, since both the
        // count and the first id are checked.
        var page = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync($"Get{set}sQuery", list));
        Assert.Equal(1, page.GetProperty("totalCount").GetInt32());
        Assert.Equal(id, page.GetProperty("items")[0].GetProperty("id").GetGuid());

        // The update body is built from the new id, so each fact can write its body before the id
        // exists.
        var updated = await _api.PostAsync($"Update{set}Command", update(id));
        Assert.True(updated.IsSuccessStatusCode, await updated.Content.ReadAsStringAsync());

        var got = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync($"Get{set}ByIdQuery", new { id }));
        // The changed field is read as a string, so changedField must name a text property of the
        // reply.
        Assert.Equal(changedValue, got.GetProperty(changedField).GetString());

        Assert.True((await _api.PostAsync($"Delete{set}Command", new { id })).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync($"Get{set}ByIdQuery", new { id })).StatusCode);
        // A second delete of the same id answers 404, so deletes do not succeed quietly on missing
        // rows.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync($"Delete{set}Command", new { id })).StatusCode);
    }

    /// <summary>
    /// Searching the description field for "respirator" finds the row described as "Dependence on
    /// respirator".
    /// </summary>
    [Fact]
    public Task IcdCode_round_trip() => RoundTripAsync("IcdCode",
        new { code = "Z99.1", description = "Dependence on respirator" },
        new { search = "respirator", searchField = "description" },
        id => new { id, code = "Z99.1", description = "Respirator", version = "ICD-10", isBillable = false, isActive = true },
        "description", "Respirator");

    /// <summary>
    /// The exact package size is the only list filter here.
    /// </summary>
    [Fact]
    public Task NdcCode_round_trip() => RoundTripAsync("NdcCode",
        new { ndcCodeValue = "0002-7510-01", description = "Insulin", packageSize = "10 mL" },
        new { filterPackageSize = "10 mL" },
        id => new { id, ndcCodeValue = "0002-7510-01", description = "Insulin", unitOfMeasure = "ML", isActive = true },
        "unitOfMeasure", "ML");

    /// <summary>
    /// "HCP" on the codeType field matches "HCPCS", so this search matches part of a value.
    /// </summary>
    [Fact]
    public Task CptHcpcsCode_round_trip() => RoundTripAsync("CptHcpcsCode",
        new { code = "J3490", shortDescription = "Unclassified drugs", codeType = "HCPCS" },
        new { search = "HCP", searchField = "codeType" },
        id => new { id, code = "J3490", shortDescription = "Unclassified", codeType = "HCPCS", isAddOn = false, isActive = true },
        "shortDescription", "Unclassified");

    [Fact]
    public Task Modifier_round_trip() => RoundTripAsync("Modifier",
        new { modifierCode = "TC", description = "Technical component", modifierType = "Pricing" },
        new { modifierCode = "TC" },
        id => new { id, modifierCode = "TC", description = "Technical only", modifierType = "Pricing", isActive = true },
        "description", "Technical only");

    /// <summary>
    /// A start-date range whose from and to are the same day still includes a row that starts on
    /// that day.
    /// </summary>
    [Fact]
    public Task AddOnCode_round_trip() => RoundTripAsync("AddOnCode",
        new { code = "99292", shortDescription = "Critical care, each addl 30 min", longDescription = "", codeType = "CPT", effectiveStartDate = "2025-01-01" },
        new { filterEffectiveStartFrom = "2025-01-01", filterEffectiveStartTo = "2025-01-01" },
        id => new { id, code = "99292", shortDescription = "Critical care add-on", longDescription = "", codeType = "CPT", isActive = true },
        "shortDescription", "Critical care add-on");

    [Fact]
    public async Task NdcCodes_sorted_by_a_shared_value_are_paged_without_repeats()
    {
        // Eight hex characters of a new Guid give a package size that no other row is expected to
        // share, so the filter below sees only these 30 rows.
        var packageSize = $"{Guid.NewGuid():N}"[..8];
        for (var i = 0; i < 30; i++)
            await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateNdcCodeCommand", new { ndcCodeValue = $"0002-{i:D4}-01", description = "Tie", packageSize }));

        // Every row has the same status, so sorting by status produces a full tie across all five
        // pages of 5.
        var seen = await _api.PageIdsAsync("GetNdcCodesQuery", page => new { filterPackageSize = packageSize, sortBy = "status", pageNumber = page, pageSize = 5 });
        // 30 distinct ids from 30 rows means every row appeared, so the tie did not show one row
        // twice in place of another.
        Assert.Equal(30, seen.Distinct().Count());
    }

    [Fact]
    public async Task AddOnCode_is_created_and_updated_without_a_short_description()
    {
        // The add-on code is created and then updated with no short description in either body.
        var id = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateAddOnCodeCommand", new { code = "99417", codeType = "CPT" }));
        var updated = await _api.PostAsync("UpdateAddOnCodeCommand", new { id, code = "99418", codeType = "CPT", isActive = true });
        Assert.True(updated.IsSuccessStatusCode, await updated.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task FinancialModifiers_are_seeded_and_take_an_update_and_a_delete()
    {
        // The test relies on seeded data: a financial modifier with code "62" must exist before
        // any test creates one.
        var page = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFinancialModifiersQuery", new { search = "62", searchFields = "modifierCode" }));
        var id = page.GetProperty("items")[0].GetProperty("id").GetGuid();

        var updated = await _api.PostAsync("UpdateFinancialModifierCommand",
            new { id, modifierCode = "62", factor = 0.6m, description = "Co-surgeons", isActive = true });
        Assert.True(updated.IsSuccessStatusCode, await updated.Content.ReadAsStringAsync());
        var got = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetFinancialModifierByIdQuery", new { id }));
        Assert.Equal(0.6m, got.GetProperty("factor").GetDecimal());
        // updatedAt is expected as a non-null string once the row has been updated.
        Assert.NotNull(got.GetProperty("updatedAt").GetString());

        Assert.True((await _api.PostAsync("DeleteFinancialModifierCommand", new { id })).IsSuccessStatusCode);
        // The second delete of the same id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DeleteFinancialModifierCommand", new { id })).StatusCode);
    }

    [Fact]
    public async Task Empty_or_invalid_fields_are_refused_with_400()
    {
        // Every body here must be refused with 400. These cover empty fields, a 21-character code,
        // a numeric enum value, an end date before its start and an empty id.
        var refused = new (string Name, object Body)[]
        {
            ("CreateIcdCodeCommand", new { code = "", description = "x" }),
            ("CreateNdcCodeCommand", new { ndcCodeValue = "1", description = "" }),
            ("CreateCptHcpcsCodeCommand", new { code = "99213", shortDescription = "Visit", codeType = 7 }),
            ("CreateModifierCommand", new { modifierCode = "", description = "x", modifierType = "Pricing" }),
            ("CreateAddOnCodeCommand", new { code = new string('9', 21), shortDescription = "x", codeType = "CPT" }),
            ("UpdateFinancialModifierCommand", new { id = Guid.NewGuid(), modifierCode = "50", effectiveStartDate = "2025-02-01", effectiveEndDate = "2025-01-01" }),
            ("DeleteIcdCodeCommand", new { id = Guid.Empty }),
        };
        foreach (var (name, body) in refused)
            Assert.True(HttpStatusCode.BadRequest == (await _api.PostAsync(name, body)).StatusCode, name);
    }

    [Fact]
    public async Task Updates_and_reads_of_a_missing_id_answer_404()
    {
        var id = Guid.NewGuid();
        // A modifier update with a well-formed but unknown id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("UpdateModifierCommand", new { id, modifierCode = "26", description = "x", modifierType = "Pricing" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("UpdateFinancialModifierCommand", new { id, modifierCode = "26", factor = 1 })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetFinancialModifierByIdQuery", new { id })).StatusCode);
    }
}

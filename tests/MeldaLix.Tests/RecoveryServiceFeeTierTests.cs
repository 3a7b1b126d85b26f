/*
 * Drives the recovery service fee tier endpoints through the shared ApiFactory fixture. The tests
 * read the built-in tiers, replace them for one organization and read them back. They also check
 * that a caller with no organization, or a request with an empty tier list, is refused. The
 * fixture is shared through the collection, so tiers stored for one organization stay in the
 * database. Each test therefore makes its own organization user with
 * EntityTests.OrganizationUserAsync before replacing anything.
 */
using System.Net;
using System.Text.Json;

namespace MeldaLix.Tests;

[Collection(ApiCollection.Name)]
public class RecoveryServiceFeeTierTests
{
    private readonly ApiFactory _api;

    public RecoveryServiceFeeTierTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Builds the anonymous request shape for one tier. A null `to` is an open-ended upper bound,
    /// and the read-back below keeps it as JSON null.
    /// </summary>
    private static object Tier(string label, int from, int? to, decimal feePct, int sortOrder) =>
        new { label, fromMonths = from, toMonths = to, feePct, sortOrder };

    [Fact]
    public async Task Fee_tiers_are_built_in_until_replaced_and_then_read_back()
    {
        // Built-in tiers come back with a null id. The assertions use that to tell defaults apart
        // from stored rows.
        var defaults = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetRecoveryServiceFeeTiersQuery"));
        Assert.Equal(new[] { "<=1y", "1-2y", "2-3y", "3+y" }, defaults.EnumerateArray().Select(t => t.GetProperty("label").GetString()));
        Assert.Equal(JsonValueKind.Null, defaults[0].GetProperty("id").ValueKind);

        var (client, _) = await EntityTests.OrganizationUserAsync(_api);
        var first = await _api.PostAsync("ReplaceRecoveryServiceFeeTiersCommand",
            new { tiers = new[] { Tier("<=1y", 0, 12, 20m, 0), Tier(">1y", 12, null, 35m, 1) } }, client);
        Assert.True(first.IsSuccessStatusCode, await first.Content.ReadAsStringAsync());
        // This call sends the tiers out of sort order and pads one label with spaces. The
        // read-back expects "<=6m" then ">6m", which shows that the second replace discarded the
        // first set, that rows are ordered by sortOrder and that labels are trimmed.
        var second = await _api.PostAsync("ReplaceRecoveryServiceFeeTiersCommand",
            new { tiers = new[] { Tier(" >6m ", 6, null, 25m, 1), Tier("<=6m", 0, 6, 15m, 0) } }, client);
        Assert.True(second.IsSuccessStatusCode, await second.Content.ReadAsStringAsync());

        var tiers = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetRecoveryServiceFeeTiersQuery", null, client));
        Assert.Equal(new[] { "<=6m", ">6m" }, tiers.EnumerateArray().Select(t => t.GetProperty("label").GetString()));
        Assert.Equal(JsonValueKind.Null, tiers[1].GetProperty("toMonths").ValueKind);
        Assert.Equal(25m, tiers[1].GetProperty("feePct").GetDecimal());
        // A stored tier carries an id, unlike the built-in ones read at the start.
        Assert.NotEqual(JsonValueKind.Null, tiers[0].GetProperty("id").ValueKind);

        // Another organization still reads the built-in tiers.
        var others = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetRecoveryServiceFeeTiersQuery"));
        Assert.Equal(JsonValueKind.Null, others[0].GetProperty("id").ValueKind);
    }

    [Fact]
    public async Task Replacing_fee_tiers_needs_an_organization_and_at_least_one_tier()
    {
        // The tier payload is valid, so the Unauthorized below comes only from the caller lacking
        // an organization.
        var tiers = new { tiers = new[] { Tier("all", 0, null, 30m, 0) } };
        var email = $"{Guid.NewGuid():N}@example.com";
        await _api.CreateUserAsync(email, "secret1", "Admin");
        var withoutOrganization = await _api.SignInAsync(email, "secret1");
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAsync("ReplaceRecoveryServiceFeeTiersCommand", tiers, withoutOrganization)).StatusCode);

        // A fresh organization user is used here, so the BadRequest comes only from the empty
        // tiers array.
        var empty = await _api.PostAsync("ReplaceRecoveryServiceFeeTiersCommand", new { tiers = Array.Empty<object>() }, (await EntityTests.OrganizationUserAsync(_api)).Client);
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
    }
}

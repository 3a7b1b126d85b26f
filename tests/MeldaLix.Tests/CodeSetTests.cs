using System.Net;
using System.Text.Json;

namespace MeldaLix.Tests;

[Collection(ApiCollection.Name)]
public class CodeSetTests
{
    private readonly ApiFactory _api;

    public CodeSetTests(ApiFactory api)
    {
        _api = api;
    }

    [Fact]
    public async Task IcdCode_is_created_listed_updated_fetched_and_deleted()
    {
        var id = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateIcdCodeCommand",
            new { code = "Z99.1", description = "Dependence on respirator", isBillable = true, isActive = true }));

        var list = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetIcdCodesQuery", new { search = "Z99.1" }));
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        Assert.Equal("ICD-10", list.GetProperty("items")[0].GetProperty("version").GetString());

        var update = await _api.PostAsync("UpdateIcdCodeCommand",
            new { id, code = "Z99.1", description = "Respirator", version = "ICD-10", isBillable = false, isActive = true });
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());

        var got = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetIcdCodeByIdQuery", new { id }));
        Assert.Equal("Respirator", got.GetProperty("description").GetString());
        Assert.False(got.GetProperty("isBillable").GetBoolean());

        Assert.True((await _api.PostAsync("DeleteIcdCodeCommand", new { id })).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetIcdCodeByIdQuery", new { id })).StatusCode);
    }
}

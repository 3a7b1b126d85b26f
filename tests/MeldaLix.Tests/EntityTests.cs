/*
 * Exercises the entity, rendering provider, location and facility commands and queries end to end
 * through the shared API host. Each request is posted by name with an anonymous JSON body, and the
 * test checks the status code or the returned JSON. OrganizationUserAsync seeds a fresh
 * organization in the database, creates an Admin user bound to it and signs that user in. Every
 * test therefore works inside its own organization, and a second call gives a separate
 * organization for the cross-organization checks. CreateEntityAsync builds on that client, while
 * ReadAsync, StatusAsync and Names turn responses into JSON, a status code or one column of a
 * paged list.
 */
using System.Net;
using System.Text.Json;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Tests;

/// <summary>
/// Joins the xUnit collection whose ApiFactory fixture is shared by its classes, so the database is
/// not empty per test and assertions rely on the fresh organizations created here.
/// </summary>
[Collection(ApiCollection.Name)]
public class EntityTests
{
    /// <summary>
    /// Fixture injected by the collection; every helper posts through it.
    /// </summary>
    private readonly ApiFactory _api;

    public EntityTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>A user of a new organization of their own, signed in.</summary>
    internal static async Task<(HttpClient Client, Guid OrganizationId)> OrganizationUserAsync(ApiFactory api)
    {
        // A new Guid per call makes both the organization name and the user email unique, so
        // several calls in one test or across tests do not collide.
        var organizationId = Guid.NewGuid();
        // The organization is written straight to the database rather than through the API,
        // because the user created next must already point at it.
        await api.WithDbAsync(async db =>
        {
            db.Organizations.Add(new Organization { Id = organizationId, Name = $"Org {organizationId:N}" });
            return await db.SaveChangesAsync();
        });
        var email = $"{organizationId:N}@example.com";
        // The callback sets the new user's OrganizationId, which is what ties the signed-in client
        // to this organization for every later request.
        await api.CreateUserAsync(email, "secret1", "Admin", u => u.OrganizationId = organizationId);
        return (await api.SignInAsync(email, "secret1"), organizationId);
    }

    /// <summary>
    /// Creates a Hospital entity and returns its id, reusing the same NPI and tax id every time,
    /// which the create command accepts. Hospital needs no type-specific field, so this body passes
    /// the per-type rules that Entity_rules_and_other_organizations checks.
    /// </summary>
    internal static async Task<Guid> CreateEntityAsync(ApiFactory api, HttpClient client, Guid organizationId, string legalName) =>
        await ApiFactory.ReadAsync<Guid>(await api.PostAsync("CreateEntityCommand", new
        {
            legalName, groupNpi = "1234567890", taxId = "12-3456789", type = "Hospital", specialties = Array.Empty<string>(), organizationId
        }, client));

    /// <summary>
    /// Posts the named request and parses the response body as a JsonElement for property checks.
    /// </summary>
    private async Task<JsonElement> ReadAsync(HttpClient client, string name, object body) =>
        await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync(name, body, client));

    /// <summary>
    /// Posts the named request and keeps only the status code, ignoring the body.
    /// </summary>
    private async Task<HttpStatusCode> StatusAsync(HttpClient client, string name, object body) =>
        (await _api.PostAsync(name, body, client)).StatusCode;

    /// <summary>
    /// Takes one string property from each element of a paged result's "items" array, in response
    /// order, so comparing it with an ordered array also checks sorting.
    /// </summary>
    private static string[] Names(JsonElement list, string property) =>
        list.GetProperty("items").EnumerateArray().Select(i => i.GetProperty(property).GetString()!).ToArray();

    [Fact]
    public async Task Entity_is_created_listed_fetched_updated_and_deleted_with_type_specific_fields()
    {
        var (client, organizationId) = await OrganizationUserAsync(_api);
        // The padded legal name and the stateLicensedFacilityType sent with a MedicalPractice let
        // the later reads show that names are trimmed and that a field belonging to another type
        // is dropped.
        var practice = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityCommand", new
        {
            legalName = " Acme Family Practice ", dba = "Acme FP", groupNpi = "1234567890", taxId = "12-3456789", type = "MedicalPractice",
            specialties = new[] { "FamilyPractice", "Pediatrics" }, stateLicensedFacilityType = "ignored", organizationId
        }, client));
        var facility = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityCommand", new
        {
            legalName = "Acme Dialysis", groupNpi = "1234567891", taxId = "12-3456780", type = "StateLicensedFacility",
            specialties = new[] { "Cardiology" }, stateLicensedFacilityType = "Dialysis center", organizationId
        }, client));

        // Sorting by legalName must put "Acme Dialysis" before "Acme Family Practice"; the
        // expected value without spaces shows the create command trimmed it.
        var list = await ReadAsync(client, "GetEntitiesQuery", new { sortBy = "legalName" });
        Assert.Equal(["Acme Dialysis", "Acme Family Practice"], Names(list, "legalName"));
        // Each list row carries the owning organization's name, which OrganizationUserAsync built
        // as "Org " plus the id.
        Assert.Equal($"Org {organizationId:N}", list.GetProperty("items")[0].GetProperty("organizationName").GetString());

        var got = await ReadAsync(client, "GetEntityDetailQuery", new { id = practice });
        // The practice keeps both specialties, has no facility type although one was sent, and
        // reads "Verified" although no status was given.
        Assert.Equal(2, got.GetProperty("specialties").GetArrayLength());
        Assert.Equal(JsonValueKind.Null, got.GetProperty("stateLicensedFacilityType").ValueKind);
        Assert.Equal("Verified", got.GetProperty("status").GetString());
        got = await ReadAsync(client, "GetEntityDetailQuery", new { id = facility });
        // The Cardiology specialty sent for the StateLicensedFacility is not kept (0 specialties),
        // while its facility type is.
        Assert.Equal(0, got.GetProperty("specialties").GetArrayLength());
        Assert.Equal("Dialysis center", got.GetProperty("stateLicensedFacilityType").GetString());

        // Switching the type clears the fields of the old one; an omitted status becomes Active.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(client, "UpdateEntityCommand", new
        {
            id = facility, legalName = "Acme Mobile", groupNpi = "1234567891", taxId = "12-3456780", type = "Other",
            specialties = new[] { "Cardiology" }, stateLicensedFacilityType = "Dialysis center", otherTypeDescription = "Mobile unit", organizationId
        }));
        got = await ReadAsync(client, "GetEntityDetailQuery", new { id = facility });
        Assert.Equal(JsonValueKind.Null, got.GetProperty("stateLicensedFacilityType").ValueKind);
        Assert.Equal("Mobile unit", got.GetProperty("otherTypeDescription").GetString());
        Assert.Equal("Active", got.GetProperty("status").GetString());

        // Deleting succeeds, and the follow-up read answers 404, showing the row is gone rather
        // than flagged.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(client, "DeleteEntityCommand", new { id = facility }));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(client, "GetEntityDetailQuery", new { id = facility }));
    }

    [Fact]
    public async Task Entities_sorted_by_a_shared_value_are_paged_without_repeats()
    {
        var (client, organizationId) = await OrganizationUserAsync(_api);
        // All 30 entities are Hospitals, so sorting by type gives every row the same key and only
        // a tie-breaker can keep the pages stable.
        for (var i = 0; i < 30; i++)
            await CreateEntityAsync(_api, client, organizationId, $"Paged {i}");

        // Walks the list in pages of 5, so six pages for 30 rows. Getting 30 distinct ids proves
        // no row was repeated or skipped between pages.
        var seen = await _api.PageIdsAsync("GetEntitiesQuery", page => new { sortBy = "type", pageNumber = page, pageSize = 5 }, client);
        Assert.Equal(30, seen.Distinct().Count());
    }

    [Fact]
    public async Task Entity_rules_and_other_organizations()
    {
        var (client, organizationId) = await OrganizationUserAsync(_api);
        // A second, unrelated organization and client, used below to probe isolation in both
        // directions.
        var (otherClient, otherOrganizationId) = await OrganizationUserAsync(_api);
        var entity = await CreateEntityAsync(_api, client, organizationId, "Mine");

        // Each type's own field is required for it.
        object Entity(string type, string? facilityType = null, string? other = null, Guid? org = null) => new
        {
            legalName = "X", groupNpi = "1", taxId = "1", type, specialties = Array.Empty<string>(),
            stateLicensedFacilityType = facilityType, otherTypeDescription = other, organizationId = org ?? organizationId
        };
        // StateLicensedFacility without a facility type and Other without a description are each
        // refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "CreateEntityCommand", Entity("StateLicensedFacility")));
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "CreateEntityCommand", Entity("Other")));
        // The same rule holds on update: switching an existing entity to StateLicensedFacility
        // without its facility type is refused.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "UpdateEntityCommand", new
        {
            id = entity, legalName = "X", groupNpi = "1", taxId = "1", type = "StateLicensedFacility", specialties = Array.Empty<string>(), organizationId
        }));

        // Another organization is out of reach: its id, its entities and its lists.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(client, "CreateEntityCommand", Entity("Hospital", org: otherOrganizationId)));
        // Another organization's client gets 404 rather than 403 for a foreign entity, for both
        // reading and deleting.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(otherClient, "GetEntityDetailQuery", new { id = entity }));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(otherClient, "DeleteEntityCommand", new { id = entity }));
        // The other organization's paged list and lookup are both empty, so neither leaks entities
        // across organizations.
        Assert.Equal(0, (await ReadAsync(otherClient, "GetEntitiesQuery", new { })).GetProperty("totalCount").GetInt32());
        Assert.Empty((await ReadAsync(otherClient, "GetEntitiesLookupQuery", new { })).EnumerateArray());
    }

    [Fact]
    public async Task Provider_is_created_linked_unlinked_updated_and_listed()
    {
        var (client, organizationId) = await OrganizationUserAsync(_api);
        var first = await CreateEntityAsync(_api, client, organizationId, "First");
        var second = await CreateEntityAsync(_api, client, organizationId, "Second");

        // The padded provider name and empty ssn check trimming and that an empty ssn is accepted;
        // the doctor starts linked only to First.
        var doctor = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityProviderCommand", new
        {
            entityIds = new[] { first }, providerName = " Dr. Roe ", npi = "1999999999", ssn = "", credential = "MD", primarySpecialty = "FamilyPractice"
        }, client));
        // A nurse practitioner's specialty is fixed by the credential, whatever was asked.
        var nurse = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityProviderCommand", new
        {
            entityIds = Array.Empty<Guid>(), providerName = "Pat", npi = "1777777777", credential = "NP", primarySpecialty = "Cardiology"
        }, client));

        // Three links are sent but the nurse is repeated, so the command reports 2, counting the
        // duplicate once.
        Assert.Equal(2, (await ReadAsync(client, "LinkEntityProvidersCommand", new
        {
            entityId = second, providers = new[] { new { entityProviderId = doctor }, new { entityProviderId = nurse }, new { entityProviderId = nurse } }
        })).GetInt32());
        // Both providers are now on Second, listed with the doctor's name trimmed.
        Assert.Equal(["Dr. Roe", "Pat"], Names(await ReadAsync(client, "GetEntityProvidersQuery", new { entityId = second }), "providerName"));

        Assert.Equal(HttpStatusCode.OK, await StatusAsync(client, "UnlinkEntityProviderCommand", new { entityId = second, entityProviderId = doctor }));
        // A second unlink of the same pair answers 404, so unlinking does not succeed quietly when
        // no link exists.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(client, "UnlinkEntityProviderCommand", new { entityId = second, entityProviderId = doctor }));
        Assert.Equal(["Pat"], Names(await ReadAsync(client, "GetEntityProvidersQuery", new { entityId = second }), "providerName"));
        // Filtering entities by provider shows the doctor is still linked to First after leaving
        // Second.
        Assert.Equal(["First"], Names(await ReadAsync(client, "GetEntitiesQuery", new { entityProviderId = doctor }), "legalName"));

        // The update sends entityIds of First only and no primarySpecialty, and deactivates the
        // nurse.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(client, "UpdateEntityProviderCommand", new
        {
            id = nurse, entityIds = new[] { first }, providerName = "Pat Smith", npi = "1777777777", credential = "NP", isActive = false
        }));
        var got = await ReadAsync(client, "GetEntityProviderDetailQuery", new { id = nurse });
        Assert.Equal("Pat Smith", got.GetProperty("providerName").GetString());
        Assert.Equal("NursePractitioner", got.GetProperty("primarySpecialty").GetString());
        // The provider type is derived from the NP credential rather than sent in the request.
        Assert.Equal("NonPhysicianPractitioner", got.GetProperty("providerType").GetString());
        Assert.False(got.GetProperty("isActive").GetBoolean());
        // The nurse was linked to Second before; only First remains, so the update replaces the
        // entity links instead of adding to them.
        Assert.Equal("First", got.GetProperty("entities").EnumerateArray().Single().GetProperty("legalName").GetString());

        var lookup = await ReadAsync(client, "GetEntityProvidersLookupQuery", new { entityId = first });
        // The lookup for First returns both providers, including the nurse just deactivated.
        Assert.Equal(["Dr. Roe", "Pat Smith"], lookup.EnumerateArray().Select(p => p.GetProperty("providerName").GetString()).ToArray());
    }

    [Fact]
    public async Task Provider_update_saves_the_new_credential()
    {
        var (client, _) = await OrganizationUserAsync(_api);
        var id = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityProviderCommand", new
        {
            entityIds = Array.Empty<Guid>(), providerName = "Maria Chen", npi = "1888888888", credential = "MD", primarySpecialty = "FamilyPractice"
        }, client));

        // Changes only the credential, from MD to NP, leaving the other fields as created.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(client, "UpdateEntityProviderCommand", new
        {
            id, entityIds = Array.Empty<Guid>(), providerName = "Maria Chen", npi = "1888888888", credential = "NP", isActive = true
        }));
        // The detail query returns the stored credential code "NP" unchanged.
        Assert.Equal("NP", (await ReadAsync(client, "GetEntityProviderDetailQuery", new { id })).GetProperty("credential").GetString());
        // Filtering by provider type "NP" finds the provider, so the filter follows the updated
        // credential. Only this organization's providers are listed, which is why the single name
        // is exact although other tests also create NP providers.
        Assert.Equal(["Maria Chen"], Names(await ReadAsync(client, "GetEntityProvidersQuery", new { filterProviderType = "NP" }), "providerName"));
    }

    [Fact]
    public async Task Provider_rules_npi_specialty_and_other_organizations()
    {
        var (client, organizationId) = await OrganizationUserAsync(_api);
        var (otherClient, otherOrganizationId) = await OrganizationUserAsync(_api);
        var entity = await CreateEntityAsync(_api, client, organizationId, "Mine");
        var foreign = await CreateEntityAsync(_api, otherClient, otherOrganizationId, "Theirs");

        // An MD provider body with Cardiology unless a specialty is given; passing null omits the
        // specialty.
        object Provider(Guid[] entityIds, string npi, string? specialty = "Cardiology") =>
            new { entityIds, providerName = "Dr. A", npi, credential = "MD", primarySpecialty = specialty };
        var provider = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityProviderCommand", Provider([entity], "1000000001"), client));
        var other = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityProviderCommand", Provider([], "1000000002"), client));

        // An MD with no primary specialty is refused.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "CreateEntityProviderCommand", Provider([entity], "1000000003", null)));
        // The padded NPI equals the first provider's NPI once trimmed, so the duplicate is
        // refused.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "CreateEntityProviderCommand", Provider([entity], " 1000000001 ")));
        // Linking to another organization's entity at creation is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "CreateEntityProviderCommand", Provider([foreign], "1000000004")));
        // Updating one provider to take another provider's NPI is refused, just as on create.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "UpdateEntityProviderCommand", new
        {
            id = other, entityIds = new[] { entity }, providerName = "Dr. B", npi = "1000000001", credential = "MD", primarySpecialty = "Cardiology", isActive = true
        }));
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "UpdateEntityProviderCommand", new
        {
            id = other, entityIds = new[] { foreign }, providerName = "Dr. B", npi = "1000000002", credential = "MD", primarySpecialty = "Cardiology", isActive = true
        }));
        // Neither organization can link across the boundary: not this client to the foreign
        // entity, and not the foreign client to this client's provider.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "LinkEntityProvidersCommand", new
        {
            entityId = foreign, providers = new[] { new { entityProviderId = other } }
        }));
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(otherClient, "LinkEntityProvidersCommand", new
        {
            entityId = foreign, providers = new[] { new { entityProviderId = other } }
        }));
        // Another organization's client cannot read this provider at all.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(otherClient, "GetEntityProviderDetailQuery", new { id = provider }));

        // An entity with linked providers, locations or facilities cannot be deleted.
        var delete = await _api.PostAsync("DeleteEntityCommand", new { id = entity }, client);
        Assert.Equal(HttpStatusCode.Conflict, delete.StatusCode);
        // The provider linked at creation is what blocks the delete, and the conflict message
        // reports the count.
        Assert.Contains("1 rendering provider(s)", await delete.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Location_is_created_linked_unlinked_updated_and_deleted()
    {
        var (client, organizationId) = await OrganizationUserAsync(_api);
        var (otherClient, otherOrganizationId) = await OrganizationUserAsync(_api);
        var first = await CreateEntityAsync(_api, client, organizationId, "First");
        var second = await CreateEntityAsync(_api, client, organizationId, "Second");
        var foreign = await CreateEntityAsync(_api, otherClient, otherOrganizationId, "Theirs");

        // A MedicalOffice location with place-of-service code "11" by default; entityIds gives its
        // initial links.
        object Location(Guid[] entityIds, string name, string type = "MedicalOffice", string? posCode = "11") =>
            new { entityIds, locationName = name, locationType = type, posCode, physicalAddress = "1 Main St" };
        var office = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityLocationCommand", Location([first], " Main Office "), client));
        // A PayToAddress location is accepted with no POS code.
        var payTo = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateEntityLocationCommand", Location([first], "Pay To", "PayToAddress", null), client));

        // A MedicalOffice with an empty POS code is refused.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "CreateEntityLocationCommand", Location([first], "No POS", posCode: "")));
        // "main office" clashes with the trimmed "Main Office" when compared without case, giving
        // 409.
        Assert.Equal(HttpStatusCode.Conflict, await StatusAsync(client, "CreateEntityLocationCommand", Location([first], "main office", posCode: "12")));
        // Linking a location to another organization's entity answers 422, unlike providers, which
        // answer 400 for the same case.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, await StatusAsync(client, "CreateEntityLocationCommand", Location([foreign], "Elsewhere", posCode: "13")));

        // payTo is listed twice, so the command reports 2 new links.
        Assert.Equal(2, (await ReadAsync(client, "LinkEntityLocationsCommand", new { entityId = second, entityLocationIds = new[] { office, payTo, payTo } })).GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "LinkEntityLocationsCommand", new { entityId = foreign, entityLocationIds = new[] { office } }));
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(client, "UnlinkEntityLocationCommand", new { entityId = second, entityLocationId = payTo }));
        // After unlinking, Second keeps only Main Office, and notLinkedToEntityId returns the
        // location that Second lacks.
        Assert.Equal(["Main Office"], Names(await ReadAsync(client, "GetEntityLocationsQuery", new { entityId = second }), "locationName"));
        Assert.Equal(["Pay To"], Names(await ReadAsync(client, "GetEntityLocationsQuery", new { notLinkedToEntityId = second }), "locationName"));

        // The update replaces payTo's links with Second only, clears the POS code, renames it and
        // deactivates it.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(client, "UpdateEntityLocationCommand", new
        {
            id = payTo, entityIds = new[] { second }, locationName = "Billing", locationType = "PayToAddress", posCode = (string?)null, physicalAddress = "PO Box 9", isActive = false
        }));
        // Moving the location to a foreign entity on update also answers 422.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, await StatusAsync(client, "UpdateEntityLocationCommand", new
        {
            id = payTo, entityIds = new[] { foreign }, locationName = "Billing", locationType = "PayToAddress", physicalAddress = "x", isActive = true
        }));
        var got = await ReadAsync(client, "GetEntityLocationDetailQuery", new { id = payTo });
        Assert.Equal("Billing", got.GetProperty("locationName").GetString());
        // Only Second is listed, so the First link from creation was replaced.
        Assert.Equal("Second", got.GetProperty("entities").EnumerateArray().Single().GetProperty("legalName").GetString());
        Assert.False(got.GetProperty("isActive").GetBoolean());

        // The other organization gets 404 for this location, while the owner's delete succeeds and
        // a later read answers 404.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(otherClient, "DeleteEntityLocationCommand", new { id = payTo }));
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(client, "DeleteEntityLocationCommand", new { id = payTo }));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(client, "GetEntityLocationDetailQuery", new { id = payTo }));
    }

    [Fact]
    public async Task Facility_is_created_listed_updated_and_deleted_only_for_its_organization()
    {
        var (client, organizationId) = await OrganizationUserAsync(_api);
        var (otherClient, otherOrganizationId) = await OrganizationUserAsync(_api);
        var entity = await CreateEntityAsync(_api, client, organizationId, "Mine");
        var foreign = await CreateEntityAsync(_api, otherClient, otherOrganizationId, "Theirs");

        // A Clinic facility body for a given organization and entity, with fixed address, zip and
        // POS code.
        object Facility(Guid org, Guid entityId, string name = "North Clinic") =>
            new { organizationId = org, name, facilityType = "Clinic", addressLine1 = "5 North Rd", zipCode = "10001", entityId, posCode = "11" };
        var id = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateFacilityCommand", Facility(organizationId, entity), client));
        // An organization id that differs from the entity's organization is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(client, "CreateFacilityCommand", Facility(otherOrganizationId, entity)));
        // Using this organization with another organization's entity answers 404.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(client, "CreateFacilityCommand", Facility(organizationId, foreign)));

        // The padded name is stored trimmed, which the search below relies on.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(client, "UpdateFacilityCommand", new
        {
            id, name = " North Clinic East ", facilityType = "Clinic", addressLine1 = "6 North Rd", zipCode = "10002", entityId = entity, isActive = false
        }));
        // Even a SuperAdmin, who reaches every organization, cannot link the facility to another organization's entity.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("UpdateFacilityCommand", new
        {
            id, name = "North Clinic East", facilityType = "Clinic", entityId = foreign, isActive = false
        })).StatusCode);
        // Searching "east" in lower case finds "North Clinic East", so the search ignores case.
        var list = await ReadAsync(client, "GetFacilitiesQuery", new { search = "east" });
        Assert.Equal(["North Clinic East"], Names(list, "name"));
        // entityDisplayName is the linked entity's legal name.
        Assert.Equal("Mine", list.GetProperty("items")[0].GetProperty("entityDisplayName").GetString());
        var got = await ReadAsync(client, "GetFacilityDetailQuery", new { id });
        Assert.Equal("6 North Rd", got.GetProperty("addressLine1").GetString());
        Assert.False(got.GetProperty("isActive").GetBoolean());
        // The other organization's facility list is empty.
        Assert.Equal(0, (await ReadAsync(otherClient, "GetFacilitiesQuery", new { })).GetProperty("totalCount").GetInt32());

        // The linked facility alone blocks deleting the entity with 409; deleting the facility
        // first then succeeds.
        Assert.Equal(HttpStatusCode.Conflict, await StatusAsync(client, "DeleteEntityCommand", new { id = entity }));
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(client, "DeleteFacilityCommand", new { id }));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(client, "GetFacilityDetailQuery", new { id }));
    }

    [Fact]
    public async Task Lookups_answer_with_entities_providers_and_the_fixed_lists()
    {
        var (client, organizationId) = await OrganizationUserAsync(_api);
        var entity = await CreateEntityAsync(_api, client, organizationId, "Looked Up");
        // A DPM provider is created without any primary specialty; the credential lookup below
        // shows DPM's specialty is locked.
        await _api.PostAsync("CreateEntityProviderCommand",
            new { entityIds = new[] { entity }, providerName = "Dr. Look", npi = "1555555555", credential = "DPM" }, client);

        // Only this organization's single entity appears in the entity lookup.
        Assert.Equal("Looked Up", (await ReadAsync(client, "GetEntitiesLookupQuery", new { })).EnumerateArray().Single().GetProperty("legalName").GetString());
        var provider = (await ReadAsync(client, "GetEntityProvidersLookupQuery", new { })).EnumerateArray().Single();
        // A provider lookup row carries the id of the entity it is linked to.
        Assert.Equal(entity, provider.GetProperty("entityId").GetGuid());

        var types = await ReadAsync(client, "GetEntityTypesLookupQuery", new { });
        // Ten entity types are returned, with "Medical Practice" as the first label.
        Assert.Equal(10, types.GetArrayLength());
        Assert.Equal("Medical Practice", types[0].GetProperty("label").GetString());
        // Specialty lookup rows pair a value with a label, and this pair must be present.
        Assert.Contains((await ReadAsync(client, "GetSpecialtiesLookupQuery", new { })).EnumerateArray(),
            s => s.GetProperty("value").GetString() == "48" && s.GetProperty("label").GetString() == "Podiatry");
        // Exactly two location types, in this order.
        Assert.Equal(["Medical Office", "Pay-To Address"],
            (await ReadAsync(client, "GetLocationTypesLookupQuery", new { })).EnumerateArray().Select(t => t.GetProperty("label").GetString()).ToArray());

        var credentials = (await ReadAsync(client, "GetProviderCredentialsLookupQuery", new { })).EnumerateArray().ToList();
        // Labels start with the credential code and a space; Single also checks each code appears
        // exactly once.
        var md = credentials.Single(c => c.GetProperty("label").GetString()!.StartsWith("MD "));
        // MD requires a specialty and DPM locks it to Podiatry, matching the refusal in the
        // provider rules test and the DPM provider accepted above.
        Assert.Equal("Required", md.GetProperty("specialtyRule").GetString());
        var dpm = credentials.Single(c => c.GetProperty("label").GetString()!.StartsWith("DPM "));
        Assert.Equal("Locked", dpm.GetProperty("specialtyRule").GetString());
        Assert.Equal("Podiatry", dpm.GetProperty("defaultSpecialtyLabel").GetString());
    }
}

using System.Text.Json;
using ClosedXML.Excel;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Tests;

/// <summary>
/// The value stage of the A/R pipeline and the jobs that read what it leaves: expected
/// reimbursement and underpayment per claim and line, the dry run, diagnostics and the recovery
/// estimate. Amounts in the comments are worked out by hand from the fee schedule lines set up.
/// </summary>
[Collection(ApiCollection.Name)]
public class ArValueTests
{
    private readonly ApiFactory _api;

    public ArValueTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>A client signed in as an admin of an organization of its own.</summary>
    private async Task<HttpClient> OrganizationClientAsync()
    {
        var email = $"{Guid.NewGuid():N}@example.com";
        await _api.CreateUserAsync(email, "secret1", "Admin", u => u.OrganizationId = Guid.NewGuid());
        return await _api.SignInAsync(email, "secret1");
    }

    private async Task<T> ReadAsync<T>(string name, object body, HttpClient? client = null) =>
        await ApiFactory.ReadAsync<T>(await _api.PostAsync(name, body, client));

    /// <summary>A session made from the intake template filled with the given lines (header to value).</summary>
    private async Task<Guid> SessionAsync(IEnumerable<Dictionary<string, object>> lines, HttpClient? client = null)
    {
        var template = (await ReadAsync<JsonElement>("GetArIntakeTemplateQuery", new { }, client)).GetProperty("content").GetBytesFromBase64();
        using var workbook = new XLWorkbook(new MemoryStream(template));
        var sheet = workbook.Worksheet(1);
        sheet.Row(2).Clear();
        var columns = sheet.Row(1).CellsUsed().ToDictionary(c => c.GetString(), c => c.Address.ColumnNumber);
        var row = 2;
        foreach (var line in lines)
        {
            foreach (var (header, value) in line)
                sheet.Cell(row, columns[header]).Value = XLCellValue.FromObject(value);
            row++;
        }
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

    [Fact]
    public async Task Recovery_estimate_charges_each_claim_the_fee_of_its_age_band()
    {
        var client = await OrganizationClientAsync();
        var tiers = await _api.PostAsync("ReplaceRecoveryServiceFeeTiersCommand", new
        {
            tiers = new object[]
            {
                new { label = "<=1y", fromMonths = 0, toMonths = 12, feePct = 20m, sortOrder = 0 },
                new { label = "1-3y", fromMonths = 12, toMonths = 36, feePct = 30m, sortOrder = 1 },
                new { label = "3y+", fromMonths = 36, toMonths = (int?)null, feePct = 50m, sortOrder = 2 }
            }
        }, client);
        Assert.True(tiers.IsSuccessStatusCode, await tiers.Content.ReadAsStringAsync());
        var sessionId = await SessionAsync([new() { ["Client Claim ID"] = "E1", ["Date of Service"] = "01/10/2025", ["CPT/HCPCS"] = "99213", ["Billed Amount"] = 1 }], client);

        // Ages 3, 18 and 40 months; the two within three years were billed 1000 and paid 600, so
        // the collection ratio is 60%.
        await _api.WithDbAsync(async db =>
        {
            var uploadedAt = (await db.ARAnalysisSessions.IgnoreQueryFilters().SingleAsync(s => s.Id == sessionId)).UploadedAt.UtcDateTime;
            foreach (var (id, months, underpayment, billed, paid) in new[] { ("E1", 3, 100m, 400m, 240m), ("E2", 18, 200m, 600m, 360m), ("E3", 40, 400m, 500m, 0m) })
            {
                db.ArAnalysisClaimDetails.Add(new ArAnalysisClaimDetail
                {
                    Id = Guid.NewGuid(), ArAnalysisSessionId = sessionId, ClientClaimId = id,
                    DateOfService = uploadedAt.AddMonths(-months).AddDays(-1).ToString("yyyy-MM-dd"),
                    ClaimUnderpayment = underpayment, TotalBilledAmount = billed, TotalInsurancePayment = paid
                });
            }
            return await db.SaveChangesAsync();
        });

        var estimate = await ReadAsync<JsonElement>("EstimateRecoveryServiceValueCommand", new { sessionId }, client);
        // Company: 100 x 20% + 200 x 30% + 400 x 50% = 280 at most, 280 x 60% = 168 adjusted.
        Assert.Equal(700m, estimate.GetProperty("clientMaxRecovery").GetDecimal());
        Assert.Equal(420m, estimate.GetProperty("clientAdjustedRecovery").GetDecimal());
        Assert.Equal(280m, estimate.GetProperty("companyMaxServiceRevenue").GetDecimal());
        Assert.Equal(168m, estimate.GetProperty("companyAdjustedServiceRevenue").GetDecimal());
        Assert.Equal(60m, estimate.GetProperty("collectionRatioPct").GetDecimal());
        Assert.Equal(new[] { 1, 1, 1 }, estimate.GetProperty("breakdown").EnumerateArray().Select(t => t.GetProperty("claimCount").GetInt32()));

        var session = await _api.WithDbAsync(db => db.ARAnalysisSessions.IgnoreQueryFilters().SingleAsync(s => s.Id == sessionId));
        Assert.Equal(700m, session.MaxPotentialRecovery);
        Assert.Equal(168m, session.CompanyAdjustedServiceRevenue);
        Assert.Contains("1-3y", session.EstimationContingencyFeesJson);
    }
}

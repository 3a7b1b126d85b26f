/*
 * Checks the intake side of analysis sessions through the API. It covers the downloadable
 * template, session creation with its validation result, the errors file, re-upload of a corrected
 * intake, listing and filtering, the status lookup, intake download, deletion with its stored
 * files, and hiding sessions from another organization. IntakeAsync builds workbooks by filling
 * the server's own template, so header names follow the validator, and CreateAsync posts them.
 * SessionFolder points at the on-disk folder for a session, letting tests count and check its
 * files.
 */
using System.Net;
using System.Text.Json;
using ClosedXML.Excel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace MeldaLix.Tests;

[Collection(ApiCollection.Name)]
public class ArAnalysisSessionTests
{
    /// <summary>
    /// Fixture shared by the collection; its Services give access to configuration and the host
    /// environment.
    /// </summary>
    private readonly ApiFactory _api;

    public ArAnalysisSessionTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Date of service and billed amount take any object, so a test can pass text the validator
    /// must reject; null falls back to a valid date and amount.
    /// </summary>
    private static Dictionary<string, object> Claim(string id, object? dateOfService = null, object? billed = null) => new()
    {
        ["Client Claim ID"] = id,
        ["Client Entity Name"] = "Acme Medical Group",
        ["Patient Name"] = "Pat Doe",
        ["Date of Service"] = dateOfService ?? "01/10/2025",
        ["Primary Payer Name"] = "Aetna",
        ["Billed Amount"] = billed ?? 150.0,
        ["Insurance Payment"] = 90.0,
        ["CPT/HCPCS"] = "99213",
        ["Units"] = 1
    };

    private async Task<byte[]> TemplateAsync()
    {
        var template = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetArIntakeTemplateQuery"));
        return template.GetProperty("content").GetBytesFromBase64();
    }

    /// <summary>The template with its sample row replaced by the given claims, less one column if named.</summary>
    private async Task<byte[]> IntakeAsync(IEnumerable<Dictionary<string, object>> claims, string? dropColumn = null)
    {
        using var workbook = new XLWorkbook(new MemoryStream(await TemplateAsync()));
        var sheet = workbook.Worksheet(1);
        // Row 2 holds the template's sample claim; clearing it means an empty claim list gives a
        // sheet with headers only.
        sheet.Row(2).Clear();
        // Maps header text to column number, taken before any column is dropped.
        var columns = sheet.Row(1).CellsUsed().ToDictionary(c => c.GetString(), c => c.Address.ColumnNumber);
        var row = 2;
        foreach (var claim in claims)
        {
            foreach (var (header, value) in claim)
                sheet.Cell(row, columns[header]).Value = XLCellValue.FromObject(value);
            row++;
        }
        // The column is dropped only after all values are written. Deleting it shifts the columns
        // to its right, which would make the lookup above point at the wrong cells.
        if (dropColumn != null)
            sheet.Column(columns[dropColumn]).Delete();
        using var content = new MemoryStream();
        workbook.SaveAs(content);
        return content.ToArray();
    }

    /// <summary>
    /// client lets a test post as another user; null is passed through to PostAsync as is.
    /// </summary>
    private async Task<JsonElement> CreateAsync(byte[] file, string practice = "Smith Clinic", HttpClient? client = null, string fileName = "intake.xlsx")
    {
        return await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("CreateArAnalysisSessionCommand", new
        {
            practiceName = practice,
            sourceType = "FileIntake",
            intakeFileStream = Convert.ToBase64String(file),
            intakeFileName = fileName
        }, client));
    }

    private static IXLWorksheet Sheet(JsonElement fileResponse) =>
        new XLWorkbook(new MemoryStream(fileResponse.GetProperty("content").GetBytesFromBase64())).Worksheet(1);

    /// <summary>
    /// Joins the content root, the configured Storage:RootPath and ARAnalysis/&lt;session id&gt;;
    /// an absolute configured path would make Path.Combine drop the content root.
    /// </summary>
    private string SessionFolder(Guid id) => Path.Combine(
        _api.Services.GetRequiredService<IHostEnvironment>().ContentRootPath,
        _api.Services.GetRequiredService<IConfiguration>()["Storage:RootPath"]!, "ARAnalysis", id.ToString());

    [Fact]
    public async Task Intake_template_has_every_column_and_a_sample_row_that_validates()
    {
        var template = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetArIntakeTemplateQuery"));
        Assert.Equal("ARIntakeTemplate.xlsx", template.GetProperty("fileName").GetString());
        var sheet = Sheet(template);
        Assert.Equal("Client Claim ID", sheet.Cell(1, 1).GetString());
        // The template's header row spans 35 used cells, the column count the missing-column test
        // checks against.
        Assert.Equal(35, sheet.Row(1).CellsUsed().Count());
        Assert.Equal("CLM-0001", sheet.Cell(2, 1).GetString());

        // The unedited template, sample row included, is expected to pass validation.
        var created = await CreateAsync(template.GetProperty("content").GetBytesFromBase64());
        Assert.True(created.GetProperty("validationResult").GetProperty("success").GetBoolean());
    }

    [Fact]
    public async Task Session_from_an_intake_with_a_bad_row_is_flagged_and_its_errors_file_names_the_row()
    {
        // C2's billed amount is not a number, so two of the three rows validate.
        var created = await CreateAsync(await IntakeAsync([Claim("C1"), Claim("C2", billed: "12x"), Claim("C3")]));
        var result = created.GetProperty("validationResult");
        Assert.False(result.GetProperty("success").GetBoolean());
        Assert.Equal(3, result.GetProperty("totalRows").GetInt32());
        Assert.Equal(2, result.GetProperty("rowValidatedCount").GetInt32());
        Assert.Equal("Acme Medical Group", result.GetProperty("clientEntityName").GetString());

        var errors = Sheet(await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("DownloadDataValidationErrorsFileQuery",
            new { sessionId = created.GetProperty("sessionId").GetGuid() })));
        // The errors file row names intake row 3: the header is row 1, so C2, the second claim, is
        // row 3. It is the only error row.
        Assert.Equal(3, errors.Cell(2, 1).GetValue<int>());
        Assert.Equal("Billed Amount", errors.Cell(2, 2).GetString());
        Assert.Equal("12x", errors.Cell(2, 3).GetString());
        Assert.True(errors.Cell(3, 1).IsEmpty());
    }

    [Fact]
    public async Task Corrected_upload_passes_clears_the_errors_file_and_shows_in_the_log()
    {
        // The first intake's date has month 13 and day 40, so it fails; the upload below replaces
        // it with two valid claims.
        var sessionId = (await CreateAsync(await IntakeAsync([Claim("C1", dateOfService: "2025-13-40")]))).GetProperty("sessionId").GetGuid();

        var uploaded = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("UploadArIntakeFileCommand", new
        {
            sessionId,
            fileStream = Convert.ToBase64String(await IntakeAsync([Claim("C1"), Claim("C2")])),
            fileName = "intake-fixed.xlsx"
        }));
        Assert.True(uploaded.GetProperty("success").GetBoolean());
        // A passing upload removes the errors file both from the API and from the session folder.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DownloadDataValidationErrorsFileQuery", new { sessionId })).StatusCode);
        Assert.Empty(Directory.GetFiles(SessionFolder(sessionId), "*DataValidationErrors.xlsx"));

        var log = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetSessionLogQuery", new { sessionId }));
        var events = log.GetProperty("events").EnumerateArray().ToList();
        // Creation, the generated errors file and the upload are logged in that order.
        Assert.Equal(["SessionCreated", "FileArtifactGenerated", "FileUpload"], events.Select(e => e.GetProperty("eventType").GetString()));
        Assert.Equal("intake-fixed.xlsx", events[2].GetProperty("fileName").GetString());
        Assert.Equal("InputIntake", events[2].GetProperty("fileKind").GetString());
        Assert.Equal("admin@meldalix.local", events[2].GetProperty("actorEmail").GetString());
        // Only the validation results stage has a summary, counting the two corrected rows as
        // finalized.
        var summary = Assert.Single(log.GetProperty("stageSummaries").EnumerateArray());
        Assert.Equal("ValidationResults", summary.GetProperty("stage").GetString());
        Assert.Equal(2, summary.GetProperty("rowsFinalized").GetInt32());
        Assert.Equal(0, summary.GetProperty("rowsFlagged").GetInt32());
    }

    [Fact]
    public async Task Sessions_are_listed_with_their_status_and_the_statuses_lookup_follows_the_steps()
    {
        await CreateAsync(await IntakeAsync([Claim("L1")]), "Lister Practice");
        await CreateAsync(await IntakeAsync([Claim("L2", billed: "n/a")]), "Lister Practice Two");

        var page = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetArAnalysisSessionsQuery",
            new { search = "Lister", searchField = "practiceName", sortBy = "practiceName", sortOrder = "asc" }));
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        var items = page.GetProperty("items").EnumerateArray().ToList();
        // Sorted by practice name ascending, the valid session comes first, then the one whose
        // billed amount is invalid.
        Assert.Equal(["ValidationCompleted", "ValidationFailed"], items.Select(i => i.GetProperty("sessionStatus").GetString()));
        Assert.StartsWith("AR Analysis - Lister Practice - ", items[0].GetProperty("sessionName").GetString());
        Assert.Equal("admin@meldalix.local", items[0].GetProperty("uploadedBy").GetString());

        // A day sent with the caller's offset is that day where the caller is: the upload's day as seen far east or west of UTC.
        var uploaded = items[0].GetProperty("uploadedAt").GetDateTimeOffset();
        // The offset moves the local date off the UTC date. At 12:00 UTC, +14 gives 02:00 the next
        // day, and at 05:00 UTC, -12 gives 17:00 the day before. A filter on that local day finds
        // both sessions only if the server reads the day in the sent offset.
        var offset = TimeSpan.FromHours(uploaded.UtcDateTime.Hour >= 10 ? 14 : -12);
        var day = new DateTimeOffset(uploaded.ToOffset(offset).Date, offset);
        var onDay = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetArAnalysisSessionsQuery",
            new { search = "Lister", filterProcessedFrom = day, filterProcessedTo = day }));
        Assert.Equal(2, onDay.GetProperty("totalCount").GetInt32());

        // The status filter keeps only the session whose intake failed validation.
        var failed = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetArAnalysisSessionsQuery", new { status = "ValidationFailed", search = "Lister" }));
        Assert.Equal("Lister Practice Two", Assert.Single(failed.GetProperty("items").EnumerateArray()).GetProperty("practiceName").GetString());

        var statuses = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetArAnalysisSessionStatusesLookupQuery"));
        // There are twelve statuses, and entry 3 has the value 3 and a label with a space between
        // its words.
        Assert.Equal(12, statuses.GetArrayLength());
        Assert.Equal(("3", "Validation Completed"), (statuses[3].GetProperty("value").GetString(), statuses[3].GetProperty("label").GetString()));
    }

    [Fact]
    public async Task Intake_file_downloads_as_uploaded_and_delete_removes_the_session_and_its_files()
    {
        var file = await IntakeAsync([Claim("D1", billed: "bad")]);
        var sessionId = (await CreateAsync(file, fileName: "claims.xlsx")).GetProperty("sessionId").GetGuid();
        // The same bytes are uploaded again under a new name; the download returns the latest name
        // and identical content.
        await _api.PostAsync("UploadArIntakeFileCommand", new { sessionId, fileStream = Convert.ToBase64String(file), fileName = "claims-2.xlsx" });

        var intake = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("DownloadIntakeFileQuery", new { sessionId }));
        Assert.Equal("claims-2.xlsx", intake.GetProperty("fileName").GetString());
        Assert.Equal(file, intake.GetProperty("content").GetBytesFromBase64());
        // Three files are expected in the session folder at this point.
        Assert.Equal(3, Directory.GetFiles(SessionFolder(sessionId)).Length);

        Assert.True((await _api.PostAsync("DeleteArAnalysisSessionCommand", new { id = sessionId })).IsSuccessStatusCode);
        // GetFiles would throw if the folder were gone, so the folder remains, but empty.
        Assert.Empty(Directory.GetFiles(SessionFolder(sessionId)));
        // After deletion the session is unknown to every endpoint, including a second delete.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DownloadIntakeFileQuery", new { sessionId })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetSessionLogQuery", new { sessionId })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DeleteArAnalysisSessionCommand", new { id = sessionId })).StatusCode);
    }

    [Fact]
    public async Task Intake_validation_reports_missing_columns_bad_values_and_empty_files()
    {
        // Dropping Billed Amount gives one column error, with 34 of the 35 template columns
        // validated.
        var missing = (await CreateAsync(await IntakeAsync([Claim("V1")], dropColumn: "Billed Amount"))).GetProperty("validationResult");
        Assert.False(missing.GetProperty("success").GetBoolean());
        var columnError = Assert.Single(missing.GetProperty("columnErrors").EnumerateArray());
        Assert.Equal("Billed Amount", columnError.GetProperty("columnName").GetString());
        Assert.Equal(34, missing.GetProperty("columnValidatedCount").GetInt32());

        // Row 2 has a day-first date and a currency-formatted amount; only the date is reported,
        // so the amount text is accepted. Row 3 has a blank claim id and a word for an amount. Row
        // indexes are sheet rows, with the header as row 1.
        var badValues = (await CreateAsync(await IntakeAsync([Claim("V2", dateOfService: "31/12/2025", billed: "$1,200.50"), Claim("", billed: "ten")])))
            .GetProperty("validationResult");
        var rowErrors = badValues.GetProperty("rowErrors").EnumerateArray()
            .Select(e => (e.GetProperty("rowIndex").GetInt32(), e.GetProperty("columnName").GetString())).ToList();
        Assert.Equal([(2, "Date of Service"), (3, "Client Claim ID"), (3, "Billed Amount")], rowErrors);
        Assert.Equal(0, badValues.GetProperty("rowValidatedCount").GetInt32());

        // An intake with headers but no claims counts zero rows and gets one row error.
        var noRows = (await CreateAsync(await IntakeAsync([]))).GetProperty("validationResult");
        Assert.Equal(0, noRows.GetProperty("totalRows").GetInt32());
        Assert.Contains("no claim rows", Assert.Single(noRows.GetProperty("rowErrors").EnumerateArray()).GetProperty("message").GetString());

        // An empty byte array is not a workbook and yields a single column error.
        var notWorkbook = (await CreateAsync([], fileName: "empty.xlsx")).GetProperty("validationResult");
        Assert.False(notWorkbook.GetProperty("success").GetBoolean());
        Assert.Single(notWorkbook.GetProperty("columnErrors").EnumerateArray());
    }

    [Fact]
    public async Task Session_of_another_organization_is_hidden()
    {
        var sessionId = (await CreateAsync(await IntakeAsync([Claim("O1")]), "Hidden Practice")).GetProperty("sessionId").GetGuid();
        // A user of a different organization, created by the shared helper.
        var (other, _) = await EntityTests.OrganizationUserAsync(_api);

        // To that user the session is absent from listings, and every endpoint answers 404.
        var page = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetArAnalysisSessionsQuery", new { search = "Hidden Practice" }, other));
        Assert.Equal(0, page.GetProperty("totalCount").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetSessionLogQuery", new { sessionId }, other)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DownloadIntakeFileQuery", new { sessionId }, other)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("UploadArIntakeFileCommand",
            new { sessionId, fileStream = Convert.ToBase64String(await IntakeAsync([Claim("O2")])), fileName = "x.xlsx" }, other)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DeleteArAnalysisSessionCommand", new { id = sessionId }, other)).StatusCode);
        // The owning user can still download the intake, so the session itself was untouched.
        Assert.True((await _api.PostAsync("DownloadIntakeFileQuery", new { sessionId })).IsSuccessStatusCode);
    }
}

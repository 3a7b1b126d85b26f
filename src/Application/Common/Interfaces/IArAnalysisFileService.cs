using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Builds the downloadable Excel files for each AR analysis issue type and parses the user-edited
/// sheets returned for exclusions and resolutions.
/// </summary>
public interface IArAnalysisFileService
{
    /// <summary>
    /// Returns the stored intake file for the session.
    /// </summary>
    Task<ArAnalysisFileResponse?> GetIntakeFileAsync(Guid sessionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The Get...FileAsync methods load session data by id, while the Generate... methods build a
    /// file from rows the caller already holds.
    /// </summary>
    Task<ArAnalysisFileResponse?> GetClaimIntegrityConflictsFileAsync(Guid sessionId, CancellationToken cancellationToken = default);
    Task<ArAnalysisFileResponse?> GetPayerNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default);
    Task<ArAnalysisFileResponse?> GetPlanNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default);
    Task<ArAnalysisFileResponse?> GetProviderParticipationNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default);
    Task<ArAnalysisFileResponse?> GetFacilityParticipationNotFoundFileAsync(Guid sessionId, CancellationToken cancellationToken = default);
    /// <summary>Generate Excel for concatenated data validation errors from session intake file.</summary>
    Task<ArAnalysisFileResponse> GetDataValidationErrorsFileAsync(Guid sessionId, IReadOnlyList<ArValidationError> errors, CancellationToken cancellationToken = default);
    /// <summary>Retrieve stored data validation errors file from session record (set during upload via storage).</summary>
    Task<ArAnalysisFileResponse?> GetDataValidationErrorsFileForDownloadAsync(Guid sessionId, CancellationToken cancellationToken = default);
    /// <summary>Generate Excel for Claim Integrity Check conflicts (IntakeClaimId, reasons). Used when refreshing after removals.</summary>
    ArAnalysisFileResponse GenerateClaimIntegrityConflictsFile(IReadOnlyList<ClaimIntegrityConflictRowDto> rows);
    /// <summary>Generate Excel for Payer Not Found (IntakeClaimId, IntakePayerName). Used when refreshing after removals.</summary>
    ArAnalysisFileResponse GeneratePayerNotFoundFile(IReadOnlyList<PayerNotFoundRowDto> rows);

    /// <summary>Generate Excel for Plan Not Found (IntakeClaimId, IntakePayerName, IntakePlanDescription, IntakePlanTypeCode). Used when refreshing after removals.</summary>
    ArAnalysisFileResponse GeneratePlanNotFoundFile(IReadOnlyList<PlanNotFoundRowDto> rows);

    /// <summary>Generate downloadable Excel for Rendering Provider Participation Pending.</summary>
    ArAnalysisFileResponse GenerateRenderingProviderParticipationPendingFile(IReadOnlyList<RenderingProviderParticipationPendingRowDto> rows);

    /// <summary>Generate downloadable Excel for Facility Participation Pending.</summary>
    ArAnalysisFileResponse GenerateFacilityParticipationPendingFile(IReadOnlyList<FacilityParticipationPendingRowDto> rows);

    /// <summary>Parse exclusion list Excel: single column of IntakeClaimId. Returns distinct IDs (case-insensitive, trimmed).</summary>
    IReadOnlyList<string> ParseClaimIntegrityConflictsExclusions(Stream fileStream);

    /// <summary>
    /// Parse Resolve Claim Integrity sheet: columns IntakeClaimId, IntakeClientCode, IntakeProviderNpi, IntakeProviderName.
    /// Returns rows with <see cref="ClaimIntegrityConflictRowDto.Suggestions"/> populated from optional columns
    /// IntakeProviderNpiSuggestion and IntakeProviderNameSuggestion (read first when present).
    /// </summary>
    IReadOnlyList<ClaimIntegrityConflictRowDto> ParseClaimIntegrityResolveRows(Stream fileStream);

    /// <summary>Parse exclusion list Excel: single column of IntakeClaimId. Returns distinct IDs (case-insensitive, trimmed).</summary>
    IReadOnlyList<string> ParsePayerNotFoundExclusions(Stream fileStream);

    /// <summary>Parse exclusion Excel: single column of IntakeClaimId. Returns (list, error). Never throws.</summary>
    (IReadOnlyList<string> Exclusions, string? Error) TryParsePayerNotFoundExclusions(Stream fileStream);

    /// <summary>Parse Payer Not Found exclusion Excel: optional columns IntakeClaimId and IntakePayerName. Returns (exclusion tokens, payer names to exclude from re-analysis). Never throws.</summary>
    (IReadOnlyList<string> Exclusions, IReadOnlyList<string> PayerNamesToExclude, string? Error) TryParsePayerNotFoundExclusionsAndPayerNames(Stream fileStream);

    /// <summary>
    /// Read intake file (path) and return list of (IntakeClaimId, IntakePayerName) for resolve use.
    /// Used when saving resolved payer rows so we have IntakeClaimId + IntakePayerName for data row identification.
    /// </summary>
    Task<IReadOnlyList<(string IntakeClaimId, string IntakePayerName)>> ReadIntakeClaimIdAndPayerNamesAsync(string intakeFileStoragePath, CancellationToken cancellationToken = default);

    /// <summary>Parse Resolve Payer Not Found sheet: columns IntakePayerName, IntakePayerId. Returns (IntakePayerName, IntakePayerId). Never throws.</summary>
    IReadOnlyList<(string IntakePayerName, string IntakePayerId)> ParsePayerNotFoundResolveRows(Stream fileStream);

    /// <summary>Parse exclusion list Excel: single column of IntakeClaimId. Returns distinct IDs (case-insensitive, trimmed).</summary>
    IReadOnlyList<string> ParsePlanNotFoundExclusions(Stream fileStream);

    /// <summary>Parse exclusion Excel: single column of IntakeClaimId. Returns (list, error). Never throws.</summary>
    (IReadOnlyList<string> Exclusions, string? Error) TryParsePlanNotFoundExclusions(Stream fileStream);

    /// <summary>Parse Resolve Plan Not Found sheet: columns IntakePayerName, IntakePlanDescription, IntakePlanTypeCode, IntakePlanId. Returns (IntakePayerName, IntakePlanDescription, IntakePlanTypeCode, IntakePlanId). Deduplicates by payer+plan, returning most common IntakePlanId. Never throws.</summary>
    IReadOnlyList<(string IntakePayerName, string IntakePlanDescription, string IntakePlanTypeCode, string IntakePlanId)> ParsePlanNotFoundResolveRows(Stream fileStream);

    /// <summary>Parse the filled Rendering Provider Participation file: one row per (provider, payer, plan) combination with the analyst's Participation Status (IN or OON; blank when not filled). Never throws.</summary>
    IReadOnlyList<(string IntakeProviderKey, string IntakePayerKey, string IntakePlanName, string AnalystStatus)> ParseRenderingProviderParticipationResolveRows(Stream fileStream);

    /// <summary>Parse exclusion file for Rendering Provider Participation Not Found. Accepts either single-column list of Intake Claim ID or the downloadable format (Intake Claim ID, Intake Payer Name, Intake Plan Name, Intake Provider Name, ...). Returns distinct non-empty claim IDs. Never throws.</summary>
    IReadOnlyList<string> ParseRenderingProviderParticipationExclusions(Stream fileStream);

    /// <summary>Parse Rendering Provider Participation Not Found file to collect all (Provider, Payer, Plan) combinations. Returns (IntakeProviderKey, IntakePayerKey, IntakePlanName). Used to mark all combinations out of network on skip. Never throws.</summary>
    IReadOnlyList<(string IntakeProviderKey, string IntakePayerKey, string IntakePlanName)> ParseAllProviderParticipationCombos(Stream fileStream);

    /// <summary>Parse exclusion list Excel for Facility Participation Not Found: single column of Intake Claim ID or downloadable-format file (Intake Claim ID, Intake Payer Name, Intake Plan Name, Intake Provider Name, Intake Facility Name, etc.). Returns distinct claim IDs. Never throws.</summary>
    IReadOnlyList<string> ParseFacilityParticipationExclusions(Stream fileStream);

    /// <summary>Parse the filled Facility Participation file: one row per (facility, payer, plan) combination with the analyst's Participation Status (IN or OON; blank when not filled). Never throws.</summary>
    IReadOnlyList<(string IntakeFacilityKey, string IntakePayerKey, string IntakePlanName, string AnalystStatus)> ParseFacilityParticipationResolveRows(Stream fileStream);

    /// <summary>Parse Facility Participation Not Found file: all (Facility, Payer, Plan) combinations. Returns (IntakeFacilityKey, IntakePayerKey, IntakePlanName). Never throws.</summary>
    IReadOnlyList<(string IntakeFacilityKey, string IntakePayerKey, string IntakePlanName)> ParseAllFacilityParticipationCombos(Stream fileStream);

    /// <summary>Parse Claim Integrity Check file: return all Intake Claim IDs (non-empty, distinct) from the given column. Used when try &gt;= 2 to exclude all claims in the file. Never throws.</summary>
    IReadOnlyList<string> ParseAllClaimIdsFromExcel(Stream fileStream, string idColumnName);

    /// <summary>Parse Payer Not Found download file: return Intake Payer Name values (non-empty, distinct) from the Payer Name column. Used when try &gt;= 2 to exclude payers with Payer Not Found. Never throws.</summary>
    IReadOnlyList<string> ParsePayerNamesFromPayerNotFoundFile(Stream fileStream);

    /// <summary>Parse Plan Not Found file: all (Intake Payer Name or Id, Intake Plan Description and/or Plan Type Code or Plan Id) combinations. Returns (IntakePayerKey, IntakePlanDescription, IntakePlanTypeCode).</summary>
    IReadOnlyList<(string IntakePayerKey, string IntakePlanDescription, string IntakePlanTypeCode)> ParsePlanNotFoundFileToGetPayerPlanKeys(Stream fileStream);

    /// <summary>Read intake file and return (IntakeClaimId, IntakePayerName, IntakePlanDescription, IntakePlanTypeCode) for Plan Not Found resolve use.</summary>
    Task<IReadOnlyList<(string IntakeClaimId, string IntakePayerName, string IntakePlanDescription, string IntakePlanTypeCode)>> ReadIntakeClaimIdPayerPlanAsync(string intakeFileStoragePath, CancellationToken cancellationToken = default);

    /// <summary>Parse Rendering Provider Participation Not Found file: all (Payer, Plan, Provider) combinations. Returns (IntakePayerKey, IntakePlanName, IntakeProviderKey).</summary>
    IReadOnlyList<(string IntakePayerKey, string IntakePlanName, string IntakeProviderKey)> ParseProviderParticipationFileToGetProviderPayerPlanKeys(Stream fileStream);

    /// <summary>Read intake file and return (IntakeClaimId, IntakePayerName, IntakePlanName, IntakeProviderName) for Rendering Provider resolve use.</summary>
    Task<IReadOnlyList<(string IntakeClaimId, string IntakePayerName, string IntakePlanName, string IntakeProviderName)>> ReadIntakeClaimIdProviderPayerPlanAsync(string intakeFileStoragePath, CancellationToken cancellationToken = default);
}

/*
 * Bulk settings import, keyed by SettingsImportType: the same value picks both the blank Excel
 * template and the import run, and each import is scoped to one organization.
 */
namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Service for resolving templates and importing settings entities from Excel.
/// </summary>
public interface ISettingsBulkImportService {
    /// <summary>
    /// Returns the template as raw workbook bytes, with no file name.
    /// </summary>
    byte[] GetTemplate(SettingsImportType importType);

    Task<BulkImportResult> ImportAsync(
        SettingsImportType importType,
        Guid organizationId,
        Stream fileStream,
        string fileName,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Members take positional values from zero, so inserting one shifts the number of every later
/// member wherever these are stored or sent as integers.
/// </summary>
public enum SettingsImportType {
    Payers,
    Plans,
    Entities,
    EntityProviders,
    EntityLocations,
    Facilities,
    RenderingProviderPlanParticipation,
    GroupProviderPlanParticipation,
    CptHcpcsCodes,
    IcdCodes,
    NdcCodes,
    Modifiers,
    FinancialModifiers,
    BundlingReductionRules,
    ProcedureGroupingRules,
    ApplicabilityRules,
    FeeSchedules,
    AddOnCodes
}

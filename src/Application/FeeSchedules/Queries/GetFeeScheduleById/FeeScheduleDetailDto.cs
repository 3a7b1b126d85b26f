using MeldaLix.Application.Common.Models;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLines;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleById;

/// <summary>
/// Full detail DTO for a single fee schedule, including all header fields
/// and the complete list of fee schedule lines (one per CPT/HCPCS code).
/// </summary>
/// <param name="Id">Unique fee schedule identifier.</param>
/// <param name="ScheduleCode">Human-readable schedule code (e.g. "MPFS-2025").</param>
/// <param name="Category">Schedule type category (e.g. Medicare, Medicaid, Commercial).</param>
/// <param name="State">Two-letter state abbreviation, if applicable.</param>
/// <param name="GeoType">Geographic scope type (e.g. National, State, Locality).</param>
/// <param name="GeoCode">Geographic identifier code.</param>
/// <param name="GeoName">Geographic name or label.</param>
/// <param name="BillingType">Setting-based billing type for this schedule.</param>
/// <param name="Years">Applicable calendar years for this schedule version.</param>
/// <param name="Quarters">Applicable quarters (1–4).</param>
/// <param name="CalculationModel">Fee calculation methodology.</param>
/// <param name="AdoptFeeScheduleId">Parent schedule ID when using the Adopt calculation model.</param>
/// <param name="MultiplierPct">Percentage multiplier applied when using the Multiply model.</param>
/// <param name="FallbackCategory">Fallback schedule category used when the primary schedule has no matching entry.</param>
/// <param name="Status">Publication / activation status of this schedule.</param>
/// <param name="Source">Data source attribution (e.g. CMS, payer name).</param>
/// <param name="Notes">Free-text notes or descriptions.</param>
/// <param name="Lines">Collection of individual fee schedule line entries.</param>
public record FeeScheduleDetailDto(
    Guid Id,
    string ScheduleCode,
    FeeScheduleCategory Category,
    string? State,
    FeeScheduleGeoType GeoType,
    string? GeoCode,
    string? GeoName,
    BillingType BillingType,
    List<int> Years,
    List<int> Quarters,
    CalculationModel CalculationModel,
    string? AdoptFeeScheduleId,
    decimal MultiplierPct,
    FeeScheduleCategory? FallbackCategory,
    FeeScheduleStatus Status,
    string? Source,
    string? Notes,
    List<FeeScheduleLineDto> Lines
) : AuditableDetailDto;

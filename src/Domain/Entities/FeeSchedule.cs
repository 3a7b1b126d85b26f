/*
 * Defines one fee schedule by category, geography, billing type and calculation model, with its
 * lines as a child collection.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

public class FeeSchedule : BaseAuditableEntity
{
    public string? ScheduleCode { get; set; }
    public FeeScheduleCategory Category { get; set; }
    public string? State { get; set; }
    public FeeScheduleGeoType GeoType { get; set; }
    public string? GeoCode { get; set; }
    public string? GeoName { get; set; }
    public BillingType BillingType { get; set; }
    /// <summary>
    /// Lists rather than single values, so one schedule can cover several years and quarters; both
    /// start empty.
    /// </summary>
    public List<int> Years { get; set; } = new();
    public List<int> Quarters { get; set; } = new();
    public CalculationModel CalculationModel { get; set; }

    /// <summary>The schedule whose amounts this one takes under the Adopt and Multiply models.</summary>
    public Guid? AdoptFeeScheduleId { get; set; }
    public FeeSchedule? AdoptFeeSchedule { get; set; }

    /// <summary>
    /// Non-nullable, so it reads 0 until set; this type does not fix its scale.
    /// </summary>
    public decimal MultiplierPct { get; set; }
    /// <summary>
    /// Nullable category; null means no fallback category is recorded.
    /// </summary>
    public FeeScheduleCategory? FallbackCategory { get; set; }
    public FeeScheduleStatus Status { get; set; }
    public string? Source { get; set; }
    public string? Notes { get; set; }

    public ICollection<FeeScheduleLine> Lines { get; set; } = new List<FeeScheduleLine>();
}

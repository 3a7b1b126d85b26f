/*
 * Carries the fields for a new fee schedule through MediatR, whose handler answers with a Guid.
 * Any enum field left unset takes that enum's zero value.
 */
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Commands.CreateFeeSchedule;

/// <summary>
/// AdoptFeeScheduleId carries the schedule code of the schedule to adopt, not its id.
/// </summary>
public record CreateFeeScheduleCommand : IRequest<Guid>
{
    public string? ScheduleCode { get; init; }
    public FeeScheduleCategory Category { get; init; }
    public string? State { get; init; }
    public FeeScheduleGeoType GeoType { get; init; }
    public string? GeoCode { get; init; }
    public string? GeoName { get; init; }
    public BillingType BillingType { get; init; }
    /// <summary>
    /// Both the year and quarter lists start empty rather than null when not set.
    /// </summary>
    public List<int> Years { get; init; } = new();
    public List<int> Quarters { get; init; } = new();
    public CalculationModel CalculationModel { get; init; }
    public string? AdoptFeeScheduleId { get; init; }
    public decimal MultiplierPct { get; init; }
    public FeeScheduleCategory? FallbackCategory { get; init; }
    public FeeScheduleStatus Status { get; init; }
    public string? Source { get; init; }
    public string? Notes { get; init; }
}

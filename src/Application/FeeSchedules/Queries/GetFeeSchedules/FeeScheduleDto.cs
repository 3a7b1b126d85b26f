/*
 * Describes one fee schedule as a list item, keeping its enum fields typed and inheriting from
 * AuditableListItemDto.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeSchedules;

/// <summary>
/// AdoptFeeScheduleId, FallbackCategory, Source and Notes may be null, and Years and Quarters are
/// mutable lists.
/// </summary>
public record FeeScheduleDto(
    Guid Id,
    string ScheduleCode,
    FeeScheduleCategory Category,
    string State,
    FeeScheduleGeoType GeoType,
    string GeoCode,
    string GeoName,
    BillingType BillingType,
    List<int> Years,
    List<int> Quarters,
    CalculationModel CalculationModel,
    string? AdoptFeeScheduleId,
    decimal MultiplierPct,
    FeeScheduleCategory? FallbackCategory,
    FeeScheduleStatus Status,
    string? Source,
    string? Notes) : AuditableListItemDto;

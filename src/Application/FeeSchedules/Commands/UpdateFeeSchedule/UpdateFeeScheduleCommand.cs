/*
 * Carries the new values for one fee schedule, picked out by Id, as a MediatR request whose
 * handler returns no value.
 */
using System;
using System.Collections.Generic;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Commands.UpdateFeeSchedule
{
    /// <summary>
    /// Source and Notes may be left out and default to null, FallbackCategory may be null, and
    /// nothing here checks the Years or Quarters lists.
    /// </summary>
    public record UpdateFeeScheduleCommand(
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
        string AdoptFeeScheduleId,
        decimal MultiplierPct,
        FeeScheduleCategory? FallbackCategory,
        FeeScheduleStatus Status,
        string Source = null,
        string Notes = null
    ) : IRequest;
}

/*
 * Packs the inputs for setting an entity's billable and expected fee schedules into a MediatR
 * request, which is answered with a valueless Ardalis Result.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityFeeSchedules.Commands.UpsertEntityFeeSchedule;

/// <summary>
/// Billable and expected each take a strategy, an optional Medicare percent and an optional custom
/// file stream and name.
/// </summary>
public record UpsertEntityFeeScheduleCommand(
    Guid EntityId,
    Guid OrganizationId,
    CommercialInStrategy BillableCommercialInStrategy,
    decimal? BillableMedicarePercent,
    CommercialInStrategy ExpectedCommercialInStrategy,
    decimal? ExpectedMedicarePercent,
    bool FailIfExists = false,

    // Billable custom file
    Stream? BillableCustomFile = null,
    string? BillableCustomFileName = null,

    // Expected custom file
    Stream? ExpectedCustomFile = null,
    string? ExpectedCustomFileName = null
) : IRequest<Result>;

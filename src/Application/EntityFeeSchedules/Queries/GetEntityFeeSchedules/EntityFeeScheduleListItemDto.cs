/*
 * Row shape for one entity in a paged fee-schedule list, pairing entity identity with its billable
 * and expected pricing settings.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedules;

/// <summary>
/// Audit fields come from the AuditableListItemDto base record.
/// </summary>
public record EntityFeeScheduleListItemDto(
    Guid EntityId,
    string EntityName,
    string Dba,
    EntityType EntityType,
    bool IsConfigured,
    CommercialInStrategy? BillableCommercialInStrategy,
    decimal? BillableMedicarePercent,
    CommercialInStrategy? ExpectedCommercialInStrategy,
    decimal? ExpectedMedicarePercent) : AuditableListItemDto;

/*
 * Read-side view of a participation that puts payer, provider and plan display names next to their
 * ids and the status fields.
 */
using AutoMapper;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipationDetail;

/// <summary>
/// ProviderName and PlanName are declared non-nullable even though EntityProviderId and PlanId may
/// be null; the record also inherits from AuditableDetailDto.
/// </summary>
public record GroupProviderPlanParticipationDetailDto(
    Guid Id,
    Guid? EntityProviderId,
    Guid? PlanId,
    Guid PayerId,
    string PayerName,
    string ProviderName,
    string PlanName,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive)
    : AuditableDetailDto;

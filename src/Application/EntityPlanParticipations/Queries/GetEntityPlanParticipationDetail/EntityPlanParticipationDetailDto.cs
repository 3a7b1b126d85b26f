/*
 * Carries one participation's detail back to callers: each id comes paired with a readable name,
 * and the record inherits whatever AuditableDetailDto adds.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipationDetail;
public record EntityPlanParticipationDetailDto(
    Guid Id,
    Guid EntityId,
    Guid? PlanId,
    Guid PayerId,
    string PayerName,
    string EntityName,
    string PlanName,
    string PlanDisplayName,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive) : AuditableDetailDto;

/*
 * Shapes one participation record for a detail view, adding payer, provider and plan names beside
 * their ids.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipationDetail;

/// <summary>
/// PlanName is nullable like PlanId, while PayerName and ProviderName are declared non-nullable.
/// </summary>
public record RenderingProviderPlanParticipationDetailDto(
    Guid Id,
    Guid EntityProviderId,
    Guid? PlanId,
    Guid PayerId,
    string PayerName,
    string ProviderName,
    string? PlanName,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive) : AuditableDetailDto;

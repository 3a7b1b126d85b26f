using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipations;

/// <summary>
/// One row of the paged rendering provider participation list; PlanId and PlanName are null for a
/// participation with no plan.
/// </summary>
public record RenderingProviderPlanParticipationListItemDto(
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
    bool IsActive) : AuditableListItemDto;

namespace MeldaLix.Application.Payers.Queries.GetPayerPlanDeletionImpact;

/// <summary>
/// Describes the downstream participation rows that would be cascade-deleted for a payer's plans
/// if the payer itself were soft-deleted.
/// </summary>
public record PayerPlanDeletionImpactDto(Guid PayerId, IReadOnlyList<PlanDeletionImpactDto> Plans);

/// <summary>
/// One entry per plan of the payer.
/// </summary>
public record PlanDeletionImpactDto(
    Guid PlanId,
    string PlanName,
    string PlanIdPrefix,
    IReadOnlyList<ParticipationImpactDto> RenderingParticipations,
    IReadOnlyList<ParticipationImpactDto> GroupParticipations);

/// <summary>
/// Shared by both participation lists; Id is the participation row that would be deleted.
/// </summary>
public record ParticipationImpactDto(Guid Id, string ProviderName);

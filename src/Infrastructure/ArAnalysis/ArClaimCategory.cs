using MeldaLix.Domain.Enums;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// What a claim's payer, plan, entity and rendering provider participation make of it. PayerName is
/// the matched payer's own name; PlanResponsibilityFactor is the plan's share of an out-of-network
/// claim, as a fraction; EntityId the billing entity the claim's Client Entity Name names.
/// </summary>
public record ArClaimCategory(
    string PayerName,
    string PayerEntityType,
    PlanCategory? PlanCategory,
    string? CommercialSubCategory,
    bool IsCommercialIn,
    bool IsCommercialOon,
    decimal PlanResponsibilityFactor,
    Guid? EntityId);

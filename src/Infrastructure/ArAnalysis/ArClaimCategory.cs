using MeldaLix.Domain.Enums;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// What a claim's payer, plan and rendering provider participation make of it. PlanResponsibilityFactor
/// is the plan's share of an out-of-network claim, as a fraction.
/// </summary>
public record ArClaimCategory(
    string PayerEntityType,
    PlanCategory? PlanCategory,
    string? CommercialSubCategory,
    bool IsCommercialIn,
    bool IsCommercialOon,
    decimal PlanResponsibilityFactor);

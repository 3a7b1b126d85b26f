using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Shared per-claim context that every line is calculated against. EntityId is the billing entity
/// whose own fee schedule prices an in-network commercial claim when the session uses entity fee
/// schedules.
/// </summary>
public record ArMerClaimContext(
    string PlanCategory,
    bool IsCommercialOon,
    decimal PlanResponsibilityFactor,
    string ServiceState,
    string ServiceZip,
    string PlaceOfService,
    Guid OrganizationId,
    DateTime? ServiceDate = null,
    decimal? CommercialMedicareMultiplierOverride = null,
    bool IsCommercialIn = false,
    Guid? SessionId = null,
    string? PayerEntityTypeOverride = null,
    string? ClientClaimId = null,
    Guid? EntityId = null);

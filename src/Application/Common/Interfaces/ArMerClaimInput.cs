using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Per-claim input.
/// </summary>
public record ArMerClaimInput(
    IReadOnlyList<ArMerCptLineInput> Lines,
    string? ServiceState,
    string? ServiceZip,
    PlanCategory PlanCategory,
    bool IsCommercialOon,
    Guid? PlanId,          // insurance plan id
    Guid OrganizationId,
    DateTime? ServiceDate = null);

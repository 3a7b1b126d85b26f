namespace MeldaLix.Application.Common.Models;

/// <summary>
/// How the validation stages of a run were resolved: the claims left out, and the participation
/// combinations that the user marked in or out of network instead of the master data.
/// </summary>
public record ResolutionSummaryDto(
    int TotalClaims,
    int ExcludedClaims,
    int RemainingClaims,
    int ProviderParticipationsResolved,
    int FacilityParticipationsResolved);

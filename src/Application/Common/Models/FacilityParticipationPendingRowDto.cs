namespace MeldaLix.Application.Common.Models;

/// <summary>
/// One row of the Facility Participation Pending file; rows built without Status read
/// "Pending Resolution".
/// </summary>
public record FacilityParticipationPendingRowDto(
    string FacilityName,
    string PrimaryPayerName,
    string PlanName,
    string PlanState,
    string PlanIdPrefix,
    string PlanType,
    string DosRange,
    string ParticipationStatus = "",
    string Status = "Pending Resolution"
);

/*
 * Positional records for client report rows, each holding only string fields, with the three
 * non-conflict rows giving their Status a default label callers may override.
 */
namespace MeldaLix.Application.Common.Models;

/// <summary>
/// PatientDob and DateOfService are held as strings, not date types.
/// </summary>
public record ClaimIntegrityConflictRowDto(
    string ClientClaimId,
    string ClientEntityName,
    string BillingProviderName,
    string RenderingProviderName,
    string PatientName,
    string PatientDob,
    string DateOfService,
    string PrimaryPayerName,
    string PrimaryPlanName,
    string SecondaryPayerName,
    string SecondaryPlanName,
    string LocationName,
    string ConflictReason
);

public record PayerNotFoundRowDto(
    string PrimaryPayerName,
    string ClientClaimId,
    string Status = "Pending Payer Enrollment"
);

public record PlanNotFoundRowDto(
    string PrimaryPayerName,
    string PlanName,
    string PlanId,
    string ClientClaimId,
    string Status = "Pending Plan Enrollment"
);

/// <summary>
/// ParticipationStatus defaults to an empty string, so leaving it out gives a blank value rather
/// than a label.
/// </summary>
public record RenderingProviderParticipationPendingRowDto(
    string RenderingProviderName,
    string PrimaryPayerName,
    string PlanName,
    string PlanState,
    string PlanIdPrefix,
    string PlanType,
    string DosRange,
    string ParticipationStatus = "",
    string Status = "Pending Resolution"
);

namespace MeldaLix.Application.Common.Models;

/// <summary>
/// A single raw row from an AR intake claim file.
/// </summary>
public record ArIntakeRowDto(
    int RowIndex,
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
    string PayerName,
    string PlanName,
    string PlanId,
    string BilledAmount,
    string InsurancePayment,
    string LocationName,
    string Pos,
    string State,
    string City,
    string ZipCode,
    string CptHcpcs,
    string Modifiers,
    string Units,
    // Extended analytics columns
    string? AllowedAmount = null,
    string? InsurancePaymentDate = null,
    string? AdjustmentAmount = null,
    string? InsuranceWriteOff = null,
    string? InsuranceBalanceAmount = null,
    string? PatientResponsibility = null,
    string? PaidToMember = null,
    string? PatientPayment = null,
    string? PatientPaymentDate = null,
    string? PatientWriteOff = null,
    string? PatientBalanceAmount = null
);

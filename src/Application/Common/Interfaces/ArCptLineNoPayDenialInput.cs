namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// The payment amounts of one CPT line that tell whether it was paid, denied or left open.
/// </summary>
public record ArCptLineNoPayDenialInput(
    string CptHcpcs,
    decimal PaidAmount,
    decimal? AdjustmentAmount,
    decimal? InsuranceWriteOff,
    decimal? InsuranceBalanceAmount,
    decimal? PatientResponsibility);

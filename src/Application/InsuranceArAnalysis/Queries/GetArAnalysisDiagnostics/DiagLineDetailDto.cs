using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;

/// <summary>
/// A service line of a claim as stored; the nullable amounts stay null where the intake or the
/// calculation left them out.
/// </summary>
public record DiagLineDetailDto(
    string CptHcpcs,
    string Modifiers,
    decimal Units,
    decimal BilledAmount,
    decimal PaidAmount,
    decimal? AllowedAmount,
    decimal? PatientResponsibility,
    decimal? AdjustmentAmount,
    decimal CptMerFs,
    decimal CptMerAllowed,
    decimal? CptMerOonAdjusted,
    decimal CptUnderpaymentFs,
    decimal CptUnderpaymentAllowed,
    decimal? CptUnderpaymentOon,
    NoPayDenialCategory NoPayDenialCategory);

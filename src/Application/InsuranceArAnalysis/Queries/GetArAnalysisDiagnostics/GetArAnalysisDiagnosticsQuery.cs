using System;
using System.Collections.Generic;
using Ardalis.Result;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;

/// <summary>
/// A read-only snapshot of a session for diagnosis: its state and totals, its claims as stored, the
/// configuration they were priced with and the recorded calculation steps.
/// </summary>
public record GetArAnalysisDiagnosticsQuery(Guid SessionId) : IRequest<Result<ArAnalysisDiagnosticsDto>>;

/// <summary>
/// Either coverage share can be null without the other.
/// </summary>
public record DiagPlanDto(
    Guid Id,
    Guid? PayerId,
    string PayerName,
    string PlanName,
    string Aliases,
    string PlanIdPrefix,
    bool IsUnclassified,
    string PlanCategory,
    string PlanType,
    bool OonBenefits,
    decimal? PlanResponsibilityPct,
    decimal? PatientResponsibilityPct,
    bool ProviderParticipationApplicable,
    string Status);

/// <summary>
/// Record equality compares Years, Quarters and Lines by reference, so two schedules with matching
/// contents but separate lists are not equal.
/// </summary>
public record DiagFeeScheduleDto(
    Guid Id,
    string ScheduleCode,
    string Category,
    string State,
    string BillingType,
    List<int> Years,
    List<int> Quarters,
    decimal MultiplierPct,
    string FallbackCategory,
    string Status,
    int LineCount,
    IReadOnlyList<DiagFeeScheduleLineDto> Lines);

public record DiagFeeScheduleLineDto(
    string CptHcpcs,
    string Modifier,
    string Zip,
    decimal FeeAmount,
    decimal? Rv);

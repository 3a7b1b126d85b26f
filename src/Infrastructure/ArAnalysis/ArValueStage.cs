/*
 * Runs only after WaitingForAsync finds nothing missing; otherwise it records the waiting status
 * on the session and returns. Once ready, it opens the diagnostics for the session, has
 * ArValueCalculator price the intake rows, and deletes the session's previous claim details and
 * skip logs. It then tracks the new rows, adds four stage summaries and copies the totals from
 * ArValueCalculation onto the session. One SaveChangesAsync writes everything, and FlushAsync on
 * the diagnostics follows it.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// The pipeline's value stage: waits (saving the waiting status) until the session has a fee
/// schedule application mode and what that mode needs. Then prices the claims, replaces the session's
/// earlier results with them, and sets the value, underpayment and recovery steps done with their
/// stage summaries and the session's totals. Diagnostics, when enabled, are written after the results.
/// </summary>
public class ArValueStage
{
    private readonly IApplicationDbContext _context;
    private readonly ArValueCalculator _calculator;
    private readonly IArCalculationDiagnostics _diagnostics;

    public ArValueStage(IApplicationDbContext context, ArValueCalculator calculator, IArCalculationDiagnostics diagnostics)
    {
        _context = context;
        _calculator = calculator;
        _diagnostics = diagnostics;
    }

    public async Task RunAsync(ARAnalysisSession session, IReadOnlyList<ArIntakeRowDto> rows, CancellationToken cancellationToken)
    {
        var waitingFor = await WaitingForAsync(_context, session, cancellationToken);
        if (waitingFor != null)
        {
            // The status is only set on the tracked session and nothing is saved here; earlier
            // claim details and skip logs stay as they were.
            session.ValueCalculationStatus = waitingFor;
            return;
        }

        _diagnostics.BeginSession(session.Id, session.OrganizationId);
        var calculation = await _calculator.CalculateAsync(session, rows, cancellationToken);

        // ExecuteDeleteAsync runs in the database at once, not at SaveChangesAsync, so the old
        // rows are gone even if the later save fails.
        await _context.ArAnalysisClaimDetails.Where(d => d.ArAnalysisSessionId == session.Id).ExecuteDeleteAsync(cancellationToken);
        await _context.ArMerSkipLogs.Where(s => s.ArAnalysisSessionId == session.Id).ExecuteDeleteAsync(cancellationToken);
        _context.ArAnalysisClaimDetails.AddRange(calculation.Claims);
        _context.ArMerSkipLogs.AddRange(calculation.SkipLogs);

        var claims = calculation.Claims;
        var priced = claims.Where(c => c.IsMerApplicable).ToList();
        // A claim with an empty PlanCategory counts as uncategorized: with 10 claims and 2 empty,
        // the categorization summary gets 2 and 8.
        var uncategorized = claims.Count(c => c.PlanCategory.Length == 0);
        ArAnalysisPipelineService.AddSummary(_context, session, ArAnalysisPipelineStage.ClaimCategorization, claims.Count, uncategorized, claims.Count - uncategorized, null, claims.Count);
        ArAnalysisPipelineService.AddSummary(_context, session, ArAnalysisPipelineStage.ValueCalculation, claims.Count, calculation.SkipLogs.Count, priced.Count, null, claims.Sum(c => c.ServiceLineCount));
        // Only priced claims (IsMerApplicable) enter this summary, with the ones whose
        // underpayment is above zero counted apart.
        ArAnalysisPipelineService.AddSummary(_context, session, ArAnalysisPipelineStage.Underpayment, priced.Count, priced.Count(c => c.ClaimUnderpayment > 0m), priced.Count, null, priced.Count);
        ArAnalysisPipelineService.AddSummary(_context, session, ArAnalysisPipelineStage.ContingencyRecovery, priced.Count, 0, priced.Count, null, priced.Count);

        session.TotalUnderpayment = calculation.TotalUnderpayment;
        session.UnderbilledClaimCount = calculation.UnderbilledClaimCount;
        session.TotalUnderbilledAmount = calculation.TotalUnderbilledAmount;
        session.UnderpaymentByPriorityJson = ArValueCalculation.Json(calculation.UnderpaymentByPriority);
        session.ContingencyFeeScheduleJson = ArValueCalculation.Json(calculation.ContingencyFeeSchedule);
        session.ClaimCategoryBreakdownJson = ArValueCalculation.Json(calculation.ClaimCategoryBreakdown);
        session.CategorizationStatus = ArValidationStepStatus.Completed;
        // Any skip log at all marks the value step CompletedWithErrors; the categorization,
        // underpayment and recovery steps are set Completed regardless.
        session.ValueCalculationStatus = calculation.SkipLogs.Count > 0 ? ArValidationStepStatus.CompletedWithErrors : ArValidationStepStatus.Completed;
        session.UnderpaymentStatus = ArValidationStepStatus.Completed;
        session.RecoveryCalculationStatus = ArValidationStepStatus.Completed;
        // This one save writes the new claims, skip logs, summaries and session fields together.
        await _context.SaveChangesAsync(cancellationToken);

        await _diagnostics.FlushAsync(cancellationToken);
    }

    /// <summary>
    /// What the stage waits for: the mode; in CustomFs mode, for in-network commercial claims, the
    /// Medicare percentage under that strategy, else a custom fee schedule of expected amounts.
    /// </summary>
    public static async Task<ArValidationStepStatus?> WaitingForAsync(IApplicationDbContext context, ARAnalysisSession session, CancellationToken cancellationToken)
    {
        // The mode is checked first; any mode other than CustomFs needs nothing further.
        if (session.FsApplicationMode == null)
            return ArValidationStepStatus.AwaitingFsModeSelection;
        if (session.FsApplicationMode != FeeScheduleApplicationMode.CustomFs)
            return null;
        // Under MedicarePercent only the multiplier is needed. Under any other strategy, at least
        // one Expected-scope custom fee schedule line for this session ends the wait.
        if (session.CommercialInStrategy == CommercialInStrategy.MedicarePercent)
            return session.CommercialMedicareMultiplierPct == null ? ArValidationStepStatus.AwaitingMedicarePercentage : null;
        return await context.ArSessionCustomFeeScheduleLines.AnyAsync(
                l => l.ArAnalysisSessionId == session.Id && l.Scope == CustomFeeScheduleScope.Expected, cancellationToken)
            ? null
            : ArValidationStepStatus.AwaitingCustomFs;
    }
}

/*
 * Produces a preview of the value stage without storing a session result. It loads the session,
 * reads its intake file with ArIntakeReader and drops the claims on the session's excluded list.
 * The remaining rows go through the same ArValueCalculator the value stage uses. Issues come from
 * two places: what ArValueStage.WaitingForAsync reports as pending, and the calculator's skip
 * logs. The totals are sums over the calculated claims, or figures the calculation reports itself,
 * and each claim is mapped to the same DTO the stored claim details use.
 */
using System.Text.Json;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.InsuranceArAnalysis.Queries.DryRunArAnalysis;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisClaimDetails;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Runs the value calculation on the session's intake file less its excluded claims, in process,
/// and returns what the value stage would store. Where the value stage would wait for a fee schedule
/// choice the dry run goes on with what the session has and says so in its issues.
/// </summary>
public class ArDryRunService : IArDryRunService
{
    private readonly IApplicationDbContext _context;
    private readonly IArAnalysisFileService _fileService;
    private readonly ArValueCalculator _calculator;

    /// <summary>
    /// The calculator is injected as a concrete class, so the dry run prices claims with exactly
    /// the logic the value stage runs.
    /// </summary>
    public ArDryRunService(IApplicationDbContext context, IArAnalysisFileService fileService, ArValueCalculator calculator)
    {
        _context = context;
        _fileService = fileService;
        _calculator = calculator;
    }

    public async Task<DryRunArAnalysisResult> RunDryAnalysisAsync(Guid sessionId, CancellationToken cancellationToken = default)
    {
        var session = await _context.ARAnalysisSessions.AsNoTracking().FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken);
        // A session id that matches no session returns null to the caller rather than a result
        // carrying an issue.
        if (session == null)
            return null!;

        var issues = new List<DryRunIssue>();
        var intake = await _fileService.GetIntakeFileAsync(sessionId, cancellationToken);
        // Without an intake file the calculator never runs; the result has zero counts and totals,
        // no claims and this one Error issue.
        if (intake == null)
        {
            issues.Add(new DryRunIssue(DryRunIssueSeverity.Error, null, "The session has no intake file.", DryRunActionType.UploadCorrectedFile));
            return new DryRunArAnalysisResult(sessionId, 0, 0, 0m, 0m, 0m, 0m, 0m, 0, 0m, [], issues);
        }

        IReadOnlyList<MeldaLix.Application.Common.Models.ArIntakeRowDto> rows;
        // The content stream is disposed as soon as the rows are read, even if reading throws.
        await using (intake.Content)
            rows = ArIntakeReader.Read(intake.Content);
        var excluded = ExcludedClaimIds(session.ExcludedClaimIdsJson);
        // Both sides are trimmed and compared ignoring case: an excluded "clm-7" drops a row whose
        // id is "CLM-7 ". Excluded rows never reach the calculator, so they are counted neither as
        // claims nor as skipped.
        rows = rows.Where(r => !excluded.Contains(r.ClientClaimId.Trim())).ToList();

        // Fee schedule mode issues go in first, so they lead the issue list ahead of the per-claim
        // skip issues.
        issues.AddRange(await FeeScheduleModeIssuesAsync(session, cancellationToken));
        var calculation = await _calculator.CalculateAsync(session, rows, cancellationToken);
        // A date that is no date is mended in the intake file; a missing fee in the fee schedules or rules.
        issues.AddRange(calculation.SkipLogs.Select(s => ArValueCalculator.IsInvalidDate(s)
            ? new DryRunIssue(DryRunIssueSeverity.Error, s.ClientClaimId, s.Reason, DryRunActionType.UploadCorrectedFile)
            : new DryRunIssue(DryRunIssueSeverity.Warning, s.ClientClaimId, s.Reason, DryRunActionType.UpdateConfig)));

        var claims = calculation.Claims;
        // The skipped count is the number of skip logs. Billed, payment and both MER totals are
        // summed here over the calculated claims; underpayment and underbilled figures come
        // straight from the calculation.
        return new DryRunArAnalysisResult(
            sessionId,
            claims.Count,
            calculation.SkipLogs.Count,
            claims.Sum(c => c.TotalBilledAmount),
            claims.Sum(c => c.TotalInsurancePayment),
            claims.Sum(c => c.ClaimMerFs),
            claims.Sum(c => c.ClaimMerAllowed),
            calculation.TotalUnderpayment,
            calculation.UnderbilledClaimCount,
            calculation.TotalUnderbilledAmount,
            claims.Select(ToDto).ToList(),
            issues);
    }

    /// <summary>The claim ids of the session's excluded-claims list, compared without regard to case.</summary>
    public static HashSet<string> ExcludedClaimIds(string? excludedClaimIdsJson)
    {
        // The case-insensitive comparer is what lets the exclusion filter ignore case.
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Null, empty or whitespace JSON gives an empty set without parsing, and a JSON null
        // literal also ends up empty through the ?? [].
        if (!string.IsNullOrWhiteSpace(excludedClaimIdsJson))
        {
            foreach (var id in JsonSerializer.Deserialize<List<string>>(excludedClaimIdsJson) ?? [])
                ids.Add(id.Trim());
        }
        return ids;
    }

    /// <summary>What the value stage would wait for, said as an issue.</summary>
    private async Task<IEnumerable<DryRunIssue>> FeeScheduleModeIssuesAsync(ARAnalysisSession session, CancellationToken cancellationToken) =>
        await ArValueStage.WaitingForAsync(_context, session, cancellationToken) switch
        {
            ArValidationStepStatus.AwaitingFsModeSelection => [new DryRunIssue(DryRunIssueSeverity.Warning, null,
                "No fee schedule application mode is chosen; in-network commercial claims are priced by the applicability rules.", DryRunActionType.UpdateConfig)],
            ArValidationStepStatus.AwaitingMedicarePercentage => [new DryRunIssue(DryRunIssueSeverity.Warning, null,
                "No Medicare percentage is given for in-network commercial claims; their rule multipliers are used.", DryRunActionType.UpdateConfig)],
            ArValidationStepStatus.AwaitingCustomFs => [new DryRunIssue(DryRunIssueSeverity.Error, null,
                "No custom fee schedule of expected amounts is uploaded for in-network commercial claims.", DryRunActionType.UploadCorrectedFile)],
            _ => []
        };

    /// <summary>
    /// Every dry-run claim gets Guid.Empty as its id, so ClientClaimId is the only way to tell the
    /// claims apart. The line details are copied field for field.
    /// </summary>
    private static ArAnalysisClaimDetailDto ToDto(ArAnalysisClaimDetail d) => new(
        Guid.Empty,
        d.ClientClaimId,
        d.DateOfService,
        d.PayerName,
        d.PlanName,
        d.RenderingProviderName,
        d.ServiceLineCount,
        d.TotalBilledAmount,
        d.TotalInsurancePayment,
        d.TotalAllowedAmount,
        d.PayerEntityType,
        d.PlanCategory,
        d.CommercialSubCategory,
        d.ServiceType,
        d.IsMerApplicable,
        d.ClaimMerFs,
        d.ClaimMerAllowed,
        d.ClaimMerOonAdjusted,
        d.ClaimUnderpayment,
        d.IsUnderbilled,
        d.UnderbilledAmount,
        d.NoPayDenialCategory,
        d.PriorityTier,
        d.ContingencyFeePct,
        d.ContingencyFeeAmount,
        d.LineDetails.Select(l => new ArAnalysisClaimLineDetailDto(
            l.CptHcpcs,
            l.Modifiers,
            l.Units,
            l.BilledAmount,
            l.PaidAmount,
            l.AllowedAmount,
            l.AdjustmentAmount,
            l.CptMerFs,
            l.CptMerAllowed,
            l.CptMerOonAdjusted,
            l.CptUnderpaymentFs,
            l.CptUnderpaymentAllowed,
            l.CptUnderpaymentOon,
            l.NoPayDenialCategory)).ToList());
}

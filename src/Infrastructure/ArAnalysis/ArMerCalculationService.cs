using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Expected reimbursement (MER) and underpayment of a claim, line by line:
/// <list type="bullet">
/// <item>The fee: from the session's custom fee schedule when the session is in CustomFs mode
/// (except in-network commercial claims priced at a Medicare percentage), else from the schedule the
/// applicability rules pick for the line, for its units, times the rule's multiplier or, for an
/// in-network commercial claim, the claim's Medicare multiplier. A line with no fee leaves the whole
/// claim unpriced (SkipReason).</item>
/// <item>Reductions on that fee: each financial modifier the line carries multiplies it by the
/// modifier's factor; a bundling rule whose primary code is on another line of the claim prices a
/// secondary line at nothing (Bundled) or at its reduction factor (Reduction), unless the rule
/// gives way to modifier 59 and the line carries it; of the lines of one procedure group the one
/// with the lowest sort order keeps its fee and the others take the multiple procedures (51)
/// modifier's factor, unless they carry 51 already.</item>
/// <item>MER FS is the reduced fee; MER Allowed the payer's allowed amount where there is one, else
/// MER FS; for an out-of-network commercial claim MER OON is MER FS times the plan's share. Each
/// underpayment is that MER less the line's payment.</item>
/// <item>The claim's MER is the sum of its lines; its underpayment is its MER (OON where there is
/// one, else FS) less its payments; it is underbilled by what its MER FS exceeds its billed amount.</item>
/// </list>
/// </summary>
public class ArMerCalculationService : IArMerCalculationService
{
    private const string InsurancePayerEntityType = "Insurance";
    private const string DistinctServiceModifier = "59";

    private readonly IApplicationDbContext _context;
    private readonly IFeeScheduleSelectionService _feeScheduleSelection;
    private readonly IArCalculationDiagnostics _diagnostics;
    private List<FinancialModifier>? _financialModifiers;
    private List<BundlingReductionRule>? _bundlingRules;
    private List<ProcedureGroupingRule>? _groupingRules;
    private readonly Dictionary<Guid, SessionPricing?> _sessions = new();

    public ArMerCalculationService(
        IApplicationDbContext context,
        IFeeScheduleSelectionService feeScheduleSelection,
        IArCalculationDiagnostics diagnostics)
    {
        _context = context;
        _feeScheduleSelection = feeScheduleSelection;
        _diagnostics = diagnostics;
    }

    public async Task<ArMerClaimResult> CalculateMerAndUnderpaymentAsync(ArMerClaimInput input, CancellationToken cancellationToken = default)
    {
        // MERGE-TODO: the plan's responsibility share once plans are in.
        var planResponsibilityFactor = 1m;
        var context = new ArMerClaimContext(
            input.PlanCategory.ToString(),
            input.IsCommercialOon,
            planResponsibilityFactor,
            input.ServiceState ?? string.Empty,
            input.ServiceZip ?? string.Empty,
            string.Empty,
            input.OrganizationId,
            input.ServiceDate);
        return await CalculateMerForClaimAsync(input.Lines, context, cancellationToken);
    }

    public async Task<ArMerClaimResult> CalculateMerForClaimAsync(
        IReadOnlyList<ArMerCptLineInput> cptLines,
        ArMerClaimContext context,
        CancellationToken ct = default)
    {
        await LoadRulesAsync(ct);
        var session = context.SessionId is { } sessionId ? await GetSessionPricingAsync(sessionId, ct) : null;
        var useCustom = session?.Mode == FeeScheduleApplicationMode.CustomFs
            && !(context.IsCommercialIn && session.Strategy == CommercialInStrategy.MedicarePercent);

        var fees = new List<(decimal Fee, string? ScheduleCode, CptFeePercentiles? Percentiles)>();
        foreach (var line in cptLines)
        {
            var fee = useCustom
                ? CustomFee(session!, context, line, null)
                : await SystemFeeAsync(session, context, line, ct);
            if (fee.Amount == null)
            {
                Record(context, line.CptHcpcs, "Skip", fee.Message!);
                return new ArMerClaimResult(0m, 0m, null, 0m, [], false, 0m, fee.Message);
            }
            Record(context, line.CptHcpcs, "Fee", $"{line.Units} unit(s) from {fee.ScheduleCode ?? "the session's custom fee schedule"}", fee.Amount);
            fees.Add((fee.Amount.Value, fee.ScheduleCode, fee.Percentiles));
        }

        var factors = ReductionFactors(cptLines, context);
        var lineResults = new List<ArMerCptLineResult>();
        for (var i = 0; i < cptLines.Count; i++)
        {
            var line = cptLines[i];
            var (fee, scheduleCode, percentiles) = fees[i];
            var factor = factors[i];
            var merFs = Money(fee * factor);
            var merAllowed = line.AllowedAmount is > 0m ? line.AllowedAmount.Value : merFs;
            decimal? merOon = context.IsCommercialOon ? Money(merFs * context.PlanResponsibilityFactor) : null;
            lineResults.Add(new ArMerCptLineResult(
                line.CptHcpcs,
                merFs,
                merAllowed,
                merOon,
                merFs - line.PaidAmount,
                merAllowed - line.PaidAmount,
                merOon - line.PaidAmount,
                scheduleCode,
                Percentile(percentiles?.Fee50th, factor),
                Percentile(percentiles?.Fee60th, factor),
                Percentile(percentiles?.Fee70th, factor),
                Percentile(percentiles?.Fee75th, factor),
                Percentile(percentiles?.Fee80th, factor),
                Percentile(percentiles?.Fee85th, factor),
                Percentile(percentiles?.Fee90th, factor),
                Percentile(percentiles?.Fee95th, factor)));
        }

        var claimMerFs = lineResults.Sum(l => l.CptMerFs);
        var claimMerAllowed = lineResults.Sum(l => l.CptMerAllowed);
        decimal? claimMerOon = context.IsCommercialOon ? lineResults.Sum(l => l.CptMerOonPlanBenefitsAdjusted ?? 0m) : null;
        var paid = cptLines.Sum(l => l.PaidAmount);
        var underpayment = (claimMerOon ?? claimMerFs) - paid;
        var underbilled = Math.Max(0m, claimMerFs - cptLines.Sum(l => l.BilledAmount));
        Record(context, null, "Claim", $"MER {claimMerFs}, paid {paid}, underpayment {underpayment}", underpayment);

        return new ArMerClaimResult(claimMerFs, claimMerAllowed, claimMerOon, underpayment, lineResults, underbilled > 0m, underbilled);
    }

    private async Task<Fee> SystemFeeAsync(SessionPricing? session, ArMerClaimContext context, ArMerCptLineInput line, CancellationToken ct)
    {
        var request = new FeeScheduleSelectionRequest(
            context.PayerEntityTypeOverride ?? InsurancePayerEntityType,
            Enum.TryParse<PlanCategory>(context.PlanCategory, true, out var planCategory) ? planCategory : null,
            null,
            null,
            context.IsCommercialOon ? nameof(ProviderParticipation.OutOfNetwork)
                : context.IsCommercialIn ? nameof(ProviderParticipation.InNetwork) : null,
            context.ServiceState,
            null,
            context.ServiceZip,
            PlaceOfService: context.PlaceOfService,
            Modifier: line.Modifiers,
            ServiceDate: context.ServiceDate,
            ClientClaimId: context.ClientClaimId);
        var selection = await _feeScheduleSelection.ResolveFeeScheduleAsync(request, ct);

        if (selection.Category == FeeScheduleSelectionService.CustomCategory)
        {
            return session == null
                ? Fee.NotFound($"The applicability rule for {line.CptHcpcs} names the custom fee schedule, which only a session has.")
                : CustomFee(session, context, line, selection.RuleMultiplierPct);
        }
        if (selection.FeeScheduleId == Guid.Empty)
            return Fee.NotFound($"No fee schedule applies to {line.CptHcpcs}.");

        Record(context, line.CptHcpcs, "FeeSchedule", $"{selection.ScheduleCode} ({selection.Category}, {selection.BillingType})");
        var multiplier = (context.IsCommercialIn ? context.CommercialMedicareMultiplierOverride : null) ?? selection.RuleMultiplierPct;
        var fee = await _feeScheduleSelection.GetCptFeeAsync(
            selection.FeeScheduleId, line.CptHcpcs, line.Modifiers, context.ServiceZip, line.Units, ct,
            ruleMultiplierPctOverride: multiplier);
        return fee.Found
            ? new Fee(fee.FeeAmount, fee.ActualFeeScheduleCode ?? selection.ScheduleCode, fee.Percentiles, null)
            : Fee.NotFound(fee.Message ?? $"No fee for {line.CptHcpcs}.");
    }

    /// <summary>
    /// The session's custom line for the code: one for a modifier the line carries before one with
    /// none; for an in-network commercial claim the lines uploaded for those claims before the ones
    /// for all claims.
    /// </summary>
    private static Fee CustomFee(SessionPricing session, ArMerClaimContext context, ArMerCptLineInput line, decimal? multiplier)
    {
        var modifiers = FeeScheduleSelectionService.ModifierCodes(line.Modifiers);
        var custom = session.CustomLines
            .Where(l => string.Equals(l.Cpt.Trim(), line.CptHcpcs.Trim(), StringComparison.OrdinalIgnoreCase))
            .Where(l => l.Scope == CustomFeeScheduleScope.AllClaims || context.IsCommercialIn)
            .Select(l => (Line: l,
                ModifierRank: string.IsNullOrWhiteSpace(l.Modifier) ? 1 : modifiers.Contains(l.Modifier.Trim(), StringComparer.OrdinalIgnoreCase) ? 0 : -1))
            .Where(c => c.ModifierRank >= 0)
            .OrderBy(c => c.Line.Scope == CustomFeeScheduleScope.CommercialIn ? 0 : 1)
            .ThenBy(c => c.ModifierRank)
            .Select(c => c.Line)
            .FirstOrDefault();
        return custom == null
            ? Fee.NotFound($"No fee for {line.CptHcpcs} in the session's custom fee schedule.")
            : new Fee(custom.Fee * line.Units * (multiplier ?? 1m), null, null, null);
    }

    private decimal[] ReductionFactors(IReadOnlyList<ArMerCptLineInput> lines, ArMerClaimContext context)
    {
        var date = context.ServiceDate;
        var codes = lines.Select(l => l.CptHcpcs.Trim()).ToList();
        var factors = Enumerable.Repeat(1m, lines.Count).ToArray();
        var financialModifiers = _financialModifiers!.Where(m => InEffect(m.EffectiveStartDate, m.EffectiveEndDate, date)).ToList();
        var multipleProcedures = financialModifiers.FirstOrDefault(m => Same(m.ModifierCode, FinancialModifierCode.MultipleProcedures.Name));
        var groups = _groupingRules!.Where(g => InEffect(g.EffectiveStartDate, g.EffectiveEndDate, date)).ToList();

        for (var i = 0; i < lines.Count; i++)
        {
            var modifiers = FeeScheduleSelectionService.ModifierCodes(lines[i].Modifiers);
            foreach (var modifier in financialModifiers.Where(m => modifiers.Contains(m.ModifierCode, StringComparer.OrdinalIgnoreCase)))
            {
                factors[i] *= modifier.Factor;
                Record(context, codes[i], "Modifier", $"Modifier {modifier.ModifierCode} leaves {modifier.Factor}", modifier.Factor);
            }

            var otherCodes = codes.Where((_, j) => j != i).ToList();
            foreach (var rule in _bundlingRules!.Where(r => InEffect(r.EffectiveStartDate, r.EffectiveEndDate, date)
                         && Same(r.SecondaryCptCode, codes[i]) && otherCodes.Any(c => Same(c, r.PrimaryCptCode))))
            {
                if (rule.Modifier59Override && modifiers.Contains(DistinctServiceModifier))
                {
                    Record(context, codes[i], "Bundling", $"Modifier 59 overrides the rule with {rule.PrimaryCptCode}");
                    continue;
                }
                var factor = rule.RuleType == BundlingReductionRuleType.Bundled ? 0m : rule.ReductionFactor;
                factors[i] *= factor;
                Record(context, codes[i], "Bundling", $"{rule.RuleType} with {rule.PrimaryCptCode}", factor);
            }

            var group = groups.FirstOrDefault(g => Same(g.CptHcpcsCode, codes[i]));
            if (group == null || multipleProcedures == null || modifiers.Contains(multipleProcedures.ModifierCode, StringComparer.OrdinalIgnoreCase))
                continue;
            var primary = codes
                .Select((code, j) => (Index: j, Rule: groups.FirstOrDefault(g => g.GroupCode == group.GroupCode && Same(g.CptHcpcsCode, code))))
                .Where(c => c.Rule != null)
                .OrderBy(c => c.Rule!.SortOrder)
                .ThenBy(c => c.Index)
                .First();
            if (primary.Index == i)
                continue;
            factors[i] *= multipleProcedures.Factor;
            Record(context, codes[i], "Grouping", $"Group {group.GroupCode}: reduced as a further procedure to {codes[primary.Index]}", multipleProcedures.Factor);
        }

        return factors;
    }

    private async Task LoadRulesAsync(CancellationToken ct)
    {
        _financialModifiers ??= await _context.FinancialModifiers.AsNoTracking().Where(m => m.IsActive).ToListAsync(ct);
        _bundlingRules ??= await _context.BundlingReductionRules.AsNoTracking().Where(r => r.IsActive).ToListAsync(ct);
        _groupingRules ??= await _context.ProcedureGroupingRules.AsNoTracking().Where(r => r.IsActive).ToListAsync(ct);
    }

    private async Task<SessionPricing?> GetSessionPricingAsync(Guid sessionId, CancellationToken ct)
    {
        if (!_sessions.TryGetValue(sessionId, out var pricing))
        {
            var session = await _context.ARAnalysisSessions.AsNoTracking()
                .Where(s => s.Id == sessionId)
                .Select(s => new { s.FsApplicationMode, s.CommercialInStrategy })
                .FirstOrDefaultAsync(ct);
            var lines = await _context.ArSessionCustomFeeScheduleLines.AsNoTracking()
                .Where(l => l.ArAnalysisSessionId == sessionId)
                .ToListAsync(ct);
            pricing = session == null ? null : new SessionPricing(session.FsApplicationMode, session.CommercialInStrategy, lines);
            _sessions[sessionId] = pricing;
        }
        return pricing;
    }

    private void Record(ArMerClaimContext context, string? cptHcpcs, string step, string message, decimal? amount = null) =>
        _diagnostics.Record(new ArDiagnosticEntry
        {
            Id = Guid.NewGuid(),
            ClientClaimId = context.ClientClaimId ?? string.Empty,
            CptHcpcs = cptHcpcs,
            Step = step,
            Message = message,
            Amount = amount
        });

    private static bool InEffect(DateTime? start, DateTime? end, DateTime? date) =>
        date == null || ((start == null || date >= start) && (end == null || date <= end));

    private static decimal Money(decimal amount) => Math.Round(amount, 2, MidpointRounding.AwayFromZero);

    private static decimal? Percentile(decimal? fee, decimal factor) => fee is { } f ? Money(f * factor) : null;

    private static bool Same(string? a, string? b) =>
        string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    private sealed record SessionPricing(
        FeeScheduleApplicationMode? Mode,
        CommercialInStrategy? Strategy,
        IReadOnlyList<ArSessionCustomFeeScheduleLine> CustomLines);

    private sealed record Fee(decimal? Amount, string? ScheduleCode, CptFeePercentiles? Percentiles, string? Message)
    {
        public static Fee NotFound(string message) => new(null, null, null, message);
    }
}

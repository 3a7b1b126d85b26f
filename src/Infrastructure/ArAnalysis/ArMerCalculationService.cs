using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using static MeldaLix.Infrastructure.ArAnalysis.FeeScheduleSelectionService;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Expected reimbursement (MER) and underpayment of a claim, line by line:
/// <list type="bullet">
/// <item>The fee, for the line's units: from the schedule the applicability rules pick for the
/// line, times the rule's multiplier; an in-network commercial claim is priced as the session's fee
/// schedule mode says (a Medicare percentage in place of the rule's multiplier, or contracted custom
/// lines). A line priced nowhere else takes the session's custom fee schedule as its fallback; a
/// line with no fee at all leaves the whole claim unpriced (SkipReason).</item>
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
        var plan = input.PlanId is { } planId
            ? await _context.Plans.AsNoTracking().FirstOrDefaultAsync(p => p.Id == planId, cancellationToken)
            : null;
        var context = new ArMerClaimContext(
            input.PlanCategory.ToString(),
            input.IsCommercialOon,
            PlanResponsibilityFactor(plan),
            input.ServiceState ?? string.Empty,
            input.ServiceZip ?? string.Empty,
            string.Empty,
            input.OrganizationId,
            input.ServiceDate);
        return await CalculateMerForClaimAsync(input.Lines, context, cancellationToken);
    }

    /// <summary>
    /// The plan's share of an out-of-network claim as a fraction: none without out-of-network
    /// benefits, else its plan responsibility percentage (all of it when that is not set).
    /// </summary>
    public static decimal PlanResponsibilityFactor(Plan? plan) =>
        plan == null ? 1m : plan.OonBenefits ? (plan.PlanResponsibilityPct ?? 100m) / 100m : 0m;

    public async Task<ArMerClaimResult> CalculateMerForClaimAsync(
        IReadOnlyList<ArMerCptLineInput> cptLines,
        ArMerClaimContext context,
        CancellationToken ct = default)
    {
        await LoadRulesAsync(ct);
        var session = context.SessionId is { } sessionId ? await GetSessionPricingAsync(sessionId, ct) : null;
        var commercialIn = context.IsCommercialIn ? await CommercialInPricingAsync(session, context.EntityId, ct) : null;
        var medicareMultiplier = context.CommercialMedicareMultiplierOverride ?? commercialIn?.MedicareMultiplier;

        var fees = new List<(decimal Fee, string? ScheduleCode, CptFeePercentiles? Percentiles)>();
        foreach (var line in cptLines)
        {
            var fee = commercialIn?.Lines is { } contracted
                ? CustomFee(contracted, line, null)
                : await SystemFeeAsync(session, context, line, medicareMultiplier, ct);
            // The session's custom fee schedule is the fallback of a line priced nowhere else.
            if (fee.Amount == null && session?.ExpectedLines.Count > 0)
                fee = CustomFee(session.ExpectedLines, line, null) is { Amount: not null } fallback ? fallback : fee;
            if (fee.Amount == null)
            {
                Record(context, line.CptHcpcs, "Skip", fee.Message!);
                return new ArMerClaimResult(0m, 0m, null, 0m, [], false, 0m, fee.Message);
            }
            Record(context, line.CptHcpcs, "Fee", $"{line.Units} unit(s) from {fee.ScheduleCode ?? "a custom fee schedule"}", fee.Amount);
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

    /// <summary>
    /// How an in-network commercial claim is priced: in CustomFs mode by the session's strategy
    /// (its Medicare percentage, else its custom fee schedule of expected amounts); in EntityFs mode
    /// by the expected side of its entity's fee schedule, where the entity has one. Null leaves the
    /// claim to the applicability rules as any other.
    /// </summary>
    private async Task<CommercialInPricing?> CommercialInPricingAsync(SessionPricing? session, Guid? entityId, CancellationToken ct)
    {
        if (session?.Mode == FeeScheduleApplicationMode.CustomFs)
        {
            return session.Strategy == CommercialInStrategy.MedicarePercent
                ? new CommercialInPricing(session.MedicarePercent / 100m, null)
                : new CommercialInPricing(null, session.ExpectedLines);
        }
        if (session?.Mode != FeeScheduleApplicationMode.EntityFs || entityId == null)
            return null;

        var entityFs = await _context.EntityFeeSchedules.AsNoTracking()
            .Include(f => f.CustomLines)
            .FirstOrDefaultAsync(f => f.EntityId == entityId, ct);
        if (entityFs == null)
            return null;
        return entityFs.ExpectedCommercialInStrategy == CommercialInStrategy.MedicarePercent
            ? new CommercialInPricing(entityFs.ExpectedMedicarePercent / 100m, null)
            : new CommercialInPricing(null, entityFs.CustomLines
                .Where(l => l.Kind == EntityFeeScheduleAmountKind.Expected)
                .Select(l => new CustomLine(l.Cpt, l.Modifier, l.Fee))
                .ToList());
    }

    private async Task<Fee> SystemFeeAsync(SessionPricing? session, ArMerClaimContext context, ArMerCptLineInput line, decimal? medicareMultiplier, CancellationToken ct)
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
                : CustomFee(session.ExpectedLines, line, selection.RuleMultiplierPct);
        }
        if (selection.FeeScheduleId == Guid.Empty)
            return Fee.NotFound($"No fee schedule applies to {line.CptHcpcs}.");

        Record(context, line.CptHcpcs, "FeeSchedule", $"{selection.ScheduleCode} ({selection.Category}, {selection.BillingType})");
        // An in-network commercial claim priced at a Medicare percentage takes it in place of the rule's multiplier.
        var fee = await _feeScheduleSelection.GetCptFeeAsync(
            selection.FeeScheduleId, line.CptHcpcs, line.Modifiers, context.ServiceZip, line.Units, ct,
            ruleMultiplierPctOverride: medicareMultiplier ?? selection.RuleMultiplierPct);
        return fee.Found
            ? new Fee(fee.FeeAmount, fee.ActualFeeScheduleCode ?? selection.ScheduleCode, fee.Percentiles, null)
            : Fee.NotFound(fee.Message ?? $"No fee for {line.CptHcpcs}.");
    }

    /// <summary>The custom line for the code, one for a modifier the line carries before one with none, for the line's units.</summary>
    private static Fee CustomFee(IReadOnlyList<CustomLine> lines, ArMerCptLineInput line, decimal? multiplier)
    {
        var modifiers = FeeScheduleSelectionService.ModifierCodes(line.Modifiers);
        var custom = lines
            .Where(l => string.Equals(l.Cpt.Trim(), line.CptHcpcs.Trim(), StringComparison.OrdinalIgnoreCase))
            .Select(l => (Line: l,
                ModifierRank: string.IsNullOrWhiteSpace(l.Modifier) ? 1 : modifiers.Contains(l.Modifier.Trim(), StringComparer.OrdinalIgnoreCase) ? 0 : -1))
            .Where(c => c.ModifierRank >= 0)
            .OrderBy(c => c.ModifierRank)
            .Select(c => c.Line)
            .FirstOrDefault();
        return custom == null
            ? Fee.NotFound($"No fee for {line.CptHcpcs} in the custom fee schedule.")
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
                .Select(s => new { s.FsApplicationMode, s.CommercialInStrategy, s.CommercialMedicareMultiplierPct })
                .FirstOrDefaultAsync(ct);
            var lines = await _context.ArSessionCustomFeeScheduleLines.AsNoTracking()
                .Where(l => l.ArAnalysisSessionId == sessionId && l.Scope == CustomFeeScheduleScope.Expected)
                .Select(l => new CustomLine(l.Cpt, l.Modifier, l.Fee))
                .ToListAsync(ct);
            pricing = session == null
                ? null
                : new SessionPricing(session.FsApplicationMode, session.CommercialInStrategy, session.CommercialMedicareMultiplierPct, lines);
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

    private sealed record CustomLine(string Cpt, string? Modifier, decimal Fee);

    /// <summary>The session's fee schedule choices and its custom lines of expected amounts.</summary>
    private sealed record SessionPricing(
        FeeScheduleApplicationMode? Mode,
        CommercialInStrategy? Strategy,
        decimal? MedicarePercent,
        IReadOnlyList<CustomLine> ExpectedLines);

    /// <summary>A Medicare multiplier (a fraction) on the rules' fee schedule, or contracted lines in its place.</summary>
    private sealed record CommercialInPricing(decimal? MedicareMultiplier, IReadOnlyList<CustomLine>? Lines);

    private sealed record Fee(decimal? Amount, string? ScheduleCode, CptFeePercentiles? Percentiles, string? Message)
    {
        public static Fee NotFound(string message) => new(null, null, null, message);
    }
}

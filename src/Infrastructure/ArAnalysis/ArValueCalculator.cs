/*
 * Turns intake rows into unsaved claim details, one per Client Claim ID, by passing each group
 * through the categorizer, the no-pay/denial service, the MER service and the priority tier
 * service in that order. The contingency tiers and the fee schedules' billing types are read once
 * per call and shared by every claim. The order matters: a line's no-pay/denial category decides
 * whether its allowed amount reaches the MER service. MER results are copied back onto the line
 * details by position, and each claim's contingency fee is added to its tier's running total,
 * which becomes the returned fee schedule.
 */
using System.Globalization;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Commands.EstimateRecoveryServiceValue;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// The value calculation the pipeline's value stage and the dry run share: groups intake rows into
/// claims by Client Claim ID, categorizes each claim, reads its lines' no-pay/denial state, prices
/// it (MER and underpayment), places it in a priority tier and charges the contingency fee of its
/// age band. A claim whose date of service is no date, or that has a line with no fee, is kept with
/// no MER (IsMerApplicable false) and logged as skipped. Nothing is saved here.
/// </summary>
public class ArValueCalculator
{
    /// <summary>
    /// IsInvalidDate rebuilds this text with the skip's date and compares the two strings, so
    /// whatever text this holds must match what was written when the claim was skipped.
    /// </summary>
    private const string InvalidDateReason = "Date of service '{0}' is not a valid date.";

    private readonly IApplicationDbContext _context;
    private readonly IArNoPayDenialService _noPayDenial;
    private readonly IArMerCalculationService _merCalculation;
    private readonly IArPriorityTierService _priorityTier;
    private readonly ArClaimCategorizer _categorizer;

    public ArValueCalculator(
        IApplicationDbContext context,
        IArNoPayDenialService noPayDenial,
        IArMerCalculationService merCalculation,
        IArPriorityTierService priorityTier,
        ArClaimCategorizer categorizer)
    {
        _context = context;
        _noPayDenial = noPayDenial;
        _merCalculation = merCalculation;
        _priorityTier = priorityTier;
        _categorizer = categorizer;
    }

    public async Task<ArValueCalculation> CalculateAsync(ARAnalysisSession session, IReadOnlyList<ArIntakeRowDto> rows, CancellationToken cancellationToken)
    {
        var orgTiers = await EstimateRecoveryServiceValueCommandHandler.LoadOrgTiersAsync(_context, session.OrganizationId, cancellationToken);
        var tiers = EstimateRecoveryServiceValueCommandHandler.NormalizeTiers(null, orgTiers);
        // Runs parallel to tiers: slot i collects the contingency fees of the claims placed in
        // tiers[i].
        var tierFees = new decimal[tiers.Count];

        // Read once to fill each claim's ServiceType; if several schedules share a code, the first
        // one returned wins.
        var billingTypes = await _context.FeeSchedules.AsNoTracking()
            .Where(s => s.ScheduleCode != null)
            .Select(s => new { s.ScheduleCode, s.BillingType })
            .ToListAsync(cancellationToken);

        var claims = new List<ArAnalysisClaimDetail>();
        var skips = new List<ArMerSkipLog>();
        // Keys are trimmed and compared without case, so "ab1 " and "AB1" form one claim keyed
        // "ab1" or "AB1", whichever comes first; ordering by each group's lowest row index keeps
        // claims in intake order.
        foreach (var group in rows.GroupBy(r => r.ClientClaimId.Trim(), StringComparer.OrdinalIgnoreCase).OrderBy(g => g.Min(r => r.RowIndex)))
        {
            var lines = group.OrderBy(r => r.RowIndex).ToList();
            // Claim-level values such as the date of service, plan, location and place of service
            // come from the lowest-indexed row only; other rows' values for them are ignored.
            var first = lines[0];
            // Only the intake validation's formats are accepted, read in the invariant culture;
            // any other text leaves hasDate false, so the claim is categorized without a date and
            // later skipped.
            var hasDate = DateTime.TryParseExact(first.DateOfService.Trim(), ArIntakeValidationService.DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var serviceDate);
            var category = await _categorizer.CategorizeAsync(session, first, hasDate ? serviceDate : null, cancellationToken);
            // An unreadable payment counts as zero, while the other amounts stay null; the
            // categories come back in line order, which LineDetails reads by index.
            var noPay = _noPayDenial.ComputeForClaim(lines.Select(r => new ArCptLineNoPayDenialInput(
                r.CptHcpcs, AmountOrZero(r.InsurancePayment), Amount(r.AdjustmentAmount), Amount(r.InsuranceWriteOff),
                Amount(r.InsuranceBalanceAmount), Amount(r.PatientResponsibility))).ToList());

            // Billed and paid totals treat unreadable amounts as zero, while Total leaves the
            // other totals null when no line has a readable amount.
            var detail = new ArAnalysisClaimDetail
            {
                Id = Guid.NewGuid(),
                ArAnalysisSessionId = session.Id,
                OrganizationId = session.OrganizationId,
                SourceRowIndex = first.RowIndex,
                ClientClaimId = group.Key,
                DateOfService = first.DateOfService,
                PayerName = category.PayerName,
                PlanName = first.PrimaryPlanName,
                RenderingProviderName = first.RenderingProviderName,
                ServiceLineCount = lines.Count,
                TotalBilledAmount = lines.Sum(r => AmountOrZero(r.BilledAmount)),
                TotalInsurancePayment = lines.Sum(r => AmountOrZero(r.InsurancePayment)),
                TotalAllowedAmount = Total(lines, r => r.AllowedAmount),
                TotalAdjustmentAmount = Total(lines, r => r.AdjustmentAmount),
                TotalInsuranceWriteOff = Total(lines, r => r.InsuranceWriteOff),
                TotalInsuranceBalanceAmount = Total(lines, r => r.InsuranceBalanceAmount),
                TotalPatientResponsibility = Total(lines, r => r.PatientResponsibility),
                PayerEntityType = category.PayerEntityType,
                PlanCategory = category.PlanCategory?.ToString() ?? string.Empty,
                CommercialSubCategory = category.CommercialSubCategory,
                NoPayDenialCategory = noPay.ClaimCategory,
                LineDetails = lines.Select((r, i) => new ArAnalysisClaimLineDetail
                {
                    Id = Guid.NewGuid(),
                    SourceRowIndex = r.RowIndex,
                    CptHcpcs = r.CptHcpcs.Trim(),
                    Modifiers = r.Modifiers,
                    Units = Units(r.Units),
                    BilledAmount = AmountOrZero(r.BilledAmount),
                    PaidAmount = AmountOrZero(r.InsurancePayment),
                    AllowedAmount = Amount(r.AllowedAmount),
                    PatientResponsibility = Amount(r.PatientResponsibility),
                    AdjustmentAmount = Amount(r.AdjustmentAmount),
                    NoPayDenialCategory = noPay.LineCategories[i]
                }).ToList()
            };
            // The MER result lists its lines in input order, so this list lets them be matched by
            // index.
            var lineDetails = detail.LineDetails.ToList();

            string? skipReason;
            if (!hasDate)
            {
                skipReason = string.Format(CultureInfo.InvariantCulture, InvalidDateReason, first.DateOfService);
            }
            else
            {
                // A line that went unpaid has no allowed amount to go by, so its MER Allowed falls to its fee schedule amount.
                var merLines = lineDetails.Select(l => new ArMerCptLineInput(l.CptHcpcs, l.Modifiers, l.Units, l.BilledAmount, l.PaidAmount,
                    ArNoPayDenialService.IsNoPayOrDenied(l.NoPayDenialCategory) ? null : l.AllowedAmount)).ToList();
                // Carries the first row's state, ZIP and place of service together with the
                // category's commercial flags, plan share and entity, so every line of the claim
                // is priced under the same context.
                var context = new ArMerClaimContext(
                    detail.PlanCategory,
                    category.IsCommercialOon,
                    category.PlanResponsibilityFactor,
                    first.State,
                    first.ZipCode,
                    first.Pos,
                    session.OrganizationId,
                    serviceDate,
                    null,
                    category.IsCommercialIn,
                    session.Id,
                    category.PayerEntityType,
                    group.Key,
                    category.EntityId);
                var result = await _merCalculation.CalculateMerForClaimAsync(merLines, context, cancellationToken);
                // When a line has no fee, the MER service returns a skip reason with zero amounts
                // and no lines, so nothing is copied and the claim keeps its default MER values.
                skipReason = result.SkipReason;
                if (skipReason == null)
                {
                    detail.ClaimMerFs = result.ClaimMerFs;
                    detail.ClaimMerAllowed = result.ClaimMerAllowed;
                    detail.ClaimMerOonAdjusted = result.ClaimMerOonPlanBenefitsAdjusted;
                    detail.ClaimUnderpayment = result.ClaimUnderpayment;
                    detail.IsUnderbilled = result.IsUnderbilled;
                    detail.UnderbilledAmount = result.UnderbilledAmount;
                    for (var i = 0; i < lineDetails.Count; i++)
                    {
                        // Relies on LineResults matching lineDetails one to one and in the same
                        // order.
                        var line = result.LineResults[i];
                        lineDetails[i].FeeScheduleCode = line.FeeScheduleCode;
                        lineDetails[i].CptMerFs = line.CptMerFs;
                        lineDetails[i].CptMerAllowed = line.CptMerAllowed;
                        lineDetails[i].CptMerOonAdjusted = line.CptMerOonPlanBenefitsAdjusted;
                        lineDetails[i].CptUnderpaymentFs = line.CptUnderpaymentFs;
                        lineDetails[i].CptUnderpaymentAllowed = line.CptUnderpaymentAllowed;
                        lineDetails[i].CptUnderpaymentOon = line.CptUnderpaymentOon;
                    }
                    // Only the first line's schedule decides the service type; a custom-priced
                    // line has no code, and no loaded schedule has a null code, so the service
                    // type is then empty.
                    var firstCode = lineDetails[0].FeeScheduleCode;
                    detail.ServiceType = billingTypes.FirstOrDefault(s => s.ScheduleCode == firstCode)?.BillingType.ToString() ?? string.Empty;
                }
            }

            // A skipped claim is still kept, ranked into a tier and charged a contingency fee from
            // whatever underpayment it holds.
            detail.IsMerApplicable = skipReason == null;
            if (skipReason != null)
            {
                skips.Add(new ArMerSkipLog
                {
                    Id = Guid.NewGuid(),
                    ArAnalysisSessionId = session.Id,
                    ClientClaimId = group.Key,
                    DateOfService = first.DateOfService,
                    CptHcpcs = string.Join(", ", lineDetails.Select(l => l.CptHcpcs)),
                    Reason = skipReason
                });
            }

            // No thresholds are passed, so the defaults apply; for example, an underpayment of 0
            // is at or below 100 and lands in LOW.
            detail.PriorityTier = _priorityTier.GetPriorityTier(detail.ClaimUnderpayment).Tier;
            // A claim whose age fits no tier gets a negative index and then has no contingency fee
            // and is counted in no tier.
            var tierIndex = EstimateRecoveryServiceValueCommandHandler.ResolveTierIndex(tiers,
                EstimateRecoveryServiceValueCommandHandler.ClaimAgeInMonths(detail.DateOfService, session.UploadedAt));
            if (tierIndex >= 0)
            {
                detail.ContingencyFeePct = tiers[tierIndex].FeePct;
                // For example, 250.35 at 15% gives 37.5525, which is stored as 37.55; a negative
                // underpayment gives a negative fee, which also lowers its tier's total.
                detail.ContingencyFeeAmount = Math.Round(detail.ClaimUnderpayment * tiers[tierIndex].FeePct / 100m, 2, MidpointRounding.AwayFromZero);
                tierFees[tierIndex] += detail.ContingencyFeeAmount;
            }
            claims.Add(detail);
        }

        // Lists every tier in its normalized order with the fees gathered for it, including tiers
        // that took no claims.
        return new ArValueCalculation(claims, skips,
            tiers.Select((t, i) => new ContingencyEntry(t.Label, t.FeePct, tierFees[i])).ToList());
    }

    /// <summary>Whether the claim was skipped for its date of service.</summary>
    public static bool IsInvalidDate(ArMerSkipLog skip) =>
        skip.Reason == string.Format(CultureInfo.InvariantCulture, InvalidDateReason, skip.DateOfService);

    /// <summary>An intake amount or number: currency signs and thousands separators allowed; null when empty or unreadable.</summary>
    public static decimal? Amount(string? text) =>
        decimal.TryParse(text?.Replace("$", string.Empty).Trim(), NumberStyles.Currency, CultureInfo.InvariantCulture, out var value)
            ? value
            : null;

    /// <summary>
    /// Used for amounts that are always summed or compared, so an empty cell counts as no money;
    /// for example, "$1,234.50" gives 1234.50.
    /// </summary>
    private static decimal AmountOrZero(string? text) => Amount(text) ?? 0m;

    /// <summary>A line with no units counts as one unit, as fee lookups take it.</summary>
    private static decimal Units(string? text) => Amount(text) ?? 1m;

    private static decimal? Total(IReadOnlyList<ArIntakeRowDto> lines, Func<ArIntakeRowDto, string?> amount)
    {
        // With NumberStyles.Currency a value in parentheses reads as negative, for example
        // "(12.50)" as -12.50, and such values reduce the total.
        var amounts = lines.Select(r => Amount(amount(r))).Where(a => a != null).ToList();
        // Null, not zero, when every line's cell is empty or unreadable, which keeps "not
        // reported" apart from a reported zero.
        return amounts.Count == 0 ? null : amounts.Sum();
    }
}

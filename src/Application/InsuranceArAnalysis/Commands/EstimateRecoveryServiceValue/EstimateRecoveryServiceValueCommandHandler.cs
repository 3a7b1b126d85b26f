using System.Globalization;
using System.Text.Json;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.EstimateRecoveryServiceValue;

/// <summary>
/// Estimates recovery-service revenue for an AR analysis session and STORES the figures
/// on the session (ARAnalysisSession.MaxPotentialRecovery and
/// ARAnalysisSession.RiskAdjustedRecovery, plus the company service revenue figures).
///
/// Figures:
///   1. Max Potential Recovery = total of ClaimUnderpayment over every
///      ARAnalysisClaimDetail row of the session.
///   2. Risk-Adjusted Recovery = Max Potential Recovery multiplied by the historical
///      collection ratio (payments / billed for claims within 3 years of the analysis date).
///   3. Company revenue = per-tier bands from the contingency grid. Each claim falls into a
///      band by age = months between DateOfService and ARAnalysisSession.UploadedAt (the
///      date of analysis). The band fee percentage is applied to that band's
///      ClaimUnderpayment total (max) and to its risk-adjusted total (adjusted).
///
/// The resolved tier schedule is persisted as JSON on the session.
/// </summary>
public class EstimateRecoveryServiceValueCommandHandler
    : IRequestHandler<EstimateRecoveryServiceValueCommand, Result<RecoveryServiceEstimationResult>>
{
    private readonly IApplicationDbContext _context;
    private readonly IArSessionEventLogger _eventLogger;

    /// <summary>
    /// Fallback bands when neither the request nor the organisation supplies tiers. The bands are
    /// contiguous and the last is open-ended, so every age from 0 up matches one band. For example,
    /// a 30-month-old claim lands in "2-3y" at 40%.
    /// </summary>
    public static readonly RecoveryFeeTierInput[] DefaultTiers =
    {
        new("<=1y", 0, 12, 20m),
        new("1-2y", 12, 24, 30m),
        new("2-3y", 24, 36, 40m),
        new("3+y", 36, null, 50m),
    };

    public EstimateRecoveryServiceValueCommandHandler(
        IApplicationDbContext context,
        IArSessionEventLogger eventLogger)
    {
        _context = context;
        _eventLogger = eventLogger;
    }

    public async Task<Result<RecoveryServiceEstimationResult>> Handle(
        EstimateRecoveryServiceValueCommand request,
        CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

        if (session == null)
            return Result.NotFound();

        var claims = await _context.ArAnalysisClaimDetails
            .Where(c => c.ArAnalysisSessionId == request.SessionId)
            .ToListAsync(cancellationToken);

        // Org tiers come back in SortOrder, but NormalizeTiers re-sorts them by FromMonths, so
        // SortOrder does not decide band order.
        var orgTiers = await LoadOrgTiersAsync(_context, session.OrganizationId, cancellationToken);
        // Normalize ONCE so the resolved schedule (what we use AND what we persist) matches
        // exactly, and so the later tier loop can index positionally into this same list.
        var tiers = NormalizeTiers(request.Tiers, orgTiers);

        var asOf = session.UploadedAt;

        decimal totalUnderpayment = claims.Sum(c => c.ClaimUnderpayment);
        decimal totalBilled = claims.Sum(c => c.TotalBilledAmount);
        decimal totalPayment = claims.Sum(c => c.TotalInsurancePayment);

        // HCR: based on claims within the last 3 years from the date of analysis.
        var hcrCutoff = asOf.UtcDateTime.AddYears(-3);
        // Claims whose DateOfService does not parse are left out of the collection ratio, yet they
        // still count in the totals and are aged as 0 months below.
        var hcrClaims = claims.Where(c =>
            DateTime.TryParse(c.DateOfService, out var dos) && dos.ToUniversalTime() >= hcrCutoff).ToList();
        decimal hcrBilled = hcrClaims.Sum(c => c.TotalBilledAmount);
        decimal hcrPayment = hcrClaims.Sum(c => c.TotalInsurancePayment);
        // Uses the recent-claims ratio when anything recent was billed, otherwise the all-time
        // ratio, otherwise 0. For example, 600 paid on 1000 billed gives 0.6. A zero ratio makes
        // every adjusted figure 0.
        decimal collectionRatio = hcrBilled > 0m
            ? hcrPayment / hcrBilled
            : (totalBilled > 0m ? totalPayment / totalBilled : 0m);

        // These arrays are indexed positionally against `tiers`, so `tiers` must not be reordered
        // or filtered between here and the breakdown loop.
        var tierUnderpayment = new decimal[tiers.Count];
        var tierClaimCount = new int[tiers.Count];

        foreach (var claim in claims)
        {
            int months = ClaimAgeInMonths(claim.DateOfService, asOf);
            int tierIndex = ResolveTierIndex(tiers, months);
            // NormalizeTiers falls back to the non-empty defaults, so the index is -1 only if a
            // tier source yields an empty list despite that fallback.
            if (tierIndex >= 0)
            {
                tierUnderpayment[tierIndex] += claim.ClaimUnderpayment;
                tierClaimCount[tierIndex]++;
            }
        }

        decimal companyMax = 0m;
        decimal companyAdjusted = 0m;
        var breakdown = new List<RecoveryTierBreakdown>(tiers.Count);

        for (int i = 0; i < tiers.Count; i++)
        {
            var tier = tiers[i];
            decimal underpayment = tierUnderpayment[i];
            decimal adjustedUnderpayment = underpayment * collectionRatio;

            // FeePct is a whole percentage: 30 becomes 0.30. With an underpayment of 1000 and a
            // ratio of 0.6, the max fee is 300 and the adjusted fee is 180.
            decimal feeFraction = tier.FeePct / 100m;
            decimal maxFee = underpayment * feeFraction;
            decimal adjustedFee = adjustedUnderpayment * feeFraction;

            companyMax += maxFee;
            companyAdjusted += adjustedFee;

            breakdown.Add(new RecoveryTierBreakdown(
                tier.Label, tier.FromMonths, tier.ToMonths, tier.FeePct,
                tierClaimCount[i], underpayment, adjustedUnderpayment,
                maxFee, adjustedFee));
        }

        decimal clientMax = totalUnderpayment;
        decimal clientAdjusted = totalUnderpayment * collectionRatio;

        // --- Persist raw values + stamp on the session ---
        session.CompanyMaxServiceRevenue = companyMax;
        session.CompanyAdjustedServiceRevenue = companyAdjusted;
        session.MaxPotentialRecovery = clientMax;
        session.RiskAdjustedRecovery = clientAdjusted;
        // Stored and returned as a percentage (0.6 → 60), while the calculations above use the
        // fraction.
        session.HistoricalCollectionRatePct = collectionRatio * 100m;
        // Serialises the normalised list, so the stored schedule matches the order and values
        // actually applied.
        session.EstimationContingencyFeesJson = JsonSerializer.Serialize(tiers);
        session.RecoveryEstimatedAt = DateTimeOffset.UtcNow;

        // Compact log payload — avoids echoing the whole breakdown through the timeline.
        var logPayload = JsonSerializer.Serialize(new
        {
            maxPotentialRecovery = session.MaxPotentialRecovery,
            riskAdjustedRecovery = session.RiskAdjustedRecovery,
            collectionRatioPct = session.HistoricalCollectionRatePct,
        });
        await _eventLogger.LogAsync(
            request.SessionId,
            Domain.Enums.ArSessionEventType.RecoveryServiceEstimated,
            detailsJson: logPayload,
            cancellationToken: cancellationToken);

        // The session figures are only written here, after the event has been logged.
        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success(new RecoveryServiceEstimationResult(
            clientMax,
            clientAdjusted,
            companyMax,
            companyAdjusted,
            collectionRatio * 100m,
            breakdown));
    }

    public static async Task<IReadOnlyList<RecoveryFeeTierInput>> LoadOrgTiersAsync(
        IApplicationDbContext context,
        Guid organizationId,
        CancellationToken cancellationToken)
    {
        return await context.RecoveryServiceFeeTiers
            .Where(t => t.OrganizationId == organizationId)
            .OrderBy(t => t.SortOrder)
            .Select(t => new RecoveryFeeTierInput(t.Label, t.FromMonths, t.ToMonths, t.FeePct))
            .ToListAsync(cancellationToken);
    }

    /// Resolution order: request tiers → org tiers → built-in defaults. Tiers are sorted
    /// by FromMonths ascending and are entirely client-defined (any bands, any fees) —
    /// nothing here assumes a specific number of bands or specific boundaries.
    public static List<RecoveryFeeTierInput> NormalizeTiers(
        IReadOnlyList<RecoveryFeeTierInput>? requestTiers,
        IReadOnlyList<RecoveryFeeTierInput> orgTiers)
    {
        var source = (requestTiers is { Count: > 0 })
            ? requestTiers
            : (orgTiers.Count > 0 ? orgTiers : DefaultTiers);

        // Copies the source into a new sorted list. Where bands overlap, the first one in
        // FromMonths order wins, because ResolveTierIndex returns the first match.
        return source
            .OrderBy(t => t.FromMonths)
            .Select(t => new RecoveryFeeTierInput(t.Label, t.FromMonths, t.ToMonths, t.FeePct))
            .ToList();
    }

    /// FromMonths/ToMonths band, sorted by FromMonths ascending. Returns the INDEX of the
    /// band the claim falls into on its service age (inclusive FromMonths, exclusive
    /// ToMonths; ToMonths = null means open-ended). Claims matching no band fall into the
    /// last band. -1 only if the tier list is empty.
    public static int ResolveTierIndex(IReadOnlyList<RecoveryFeeTierInput> tiers, int months)
    {
        for (int i = 0; i < tiers.Count; i++)
        {
            var tier = tiers[i];
            // FromMonths is inclusive and ToMonths exclusive, so 12 months falls in a 12–24 band,
            // not a 0–12 one.
            if (months >= tier.FromMonths && (tier.ToMonths == null || months < tier.ToMonths.Value))
                return i;
        }

        // Ages that match no band, through a gap or by falling below the first FromMonths, are
        // charged at the last band's fee.
        return tiers.Count - 1;
    }

    /// Age of a claim in whole months relative to the date of analysis. Claims with an
    /// unparseable DateOfService are treated as 0 months old rather than being dropped.
    public static int ClaimAgeInMonths(string dateOfService, DateTimeOffset asOf)
    {
        if (string.IsNullOrWhiteSpace(dateOfService)
            || !DateTime.TryParse(dateOfService, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dos))
        {
            return 0;
        }

        // Counts whole calendar months, and one fewer when the day of the month has not yet been
        // reached. For example, service on 15 Jan 2023 with analysis on 10 Mar 2024 gives 14, then
        // 13.
        int months = (asOf.Year - dos.Year) * 12 + (asOf.Month - dos.Month);
        if (asOf.Day < dos.Day) months -= 1;

        // Service dates after the analysis date clamp to 0 instead of going negative.
        return months < 0 ? 0 : months;
    }
}

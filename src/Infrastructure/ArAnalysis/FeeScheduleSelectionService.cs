/*
 * Chooses the fee schedule that prices a claim line and computes a code's fee from a schedule.
 * Every database read is kept in a per-instance dictionary: the rules, schedules by category,
 * schedules by id, lines by code and ZIP mappings. Repeated lines in one run therefore query each
 * of these once. ResolveFeeScheduleAsync takes the first fitting rule and tries its primary
 * schedule, then a search of its category, then its fallback category. GetCptFeeAsync takes a
 * schedule id such as that result's and picks the best line through FindLineAsync. The caches are
 * never cleared and are plain dictionaries with no locking.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Picks the fee schedule of a claim line from the first active applicability rule (by SortOrder)
/// that fits it, and reads CPT fees from a schedule. Schedules of the rule's category are narrowed
/// to the active ones covering the service year and quarter, and ranked by geography: the locality
/// or region the service ZIP maps to, then the service state, then national. A rule that names
/// Custom prices from the session's custom fee schedule, which the result marks by the category
/// "Custom" and no schedule id; a result with no schedule id and no category means none applies.
/// </summary>
public class FeeScheduleSelectionService : IFeeScheduleSelectionService
{
    /// <summary>
    /// Category text of a Custom result, whose schedule id stays Guid.Empty because it is built
    /// from None.
    /// </summary>
    public const string CustomCategory = "Custom";

    private readonly IApplicationDbContext _context;
    /// <summary>
    /// Null until the first resolve loads the active rules in SortOrder; rules changed later are
    /// not seen by this instance.
    /// </summary>
    private List<FeeScheduleApplicabilityRule>? _rules;
    /// <summary>
    /// Active schedules per category; loading a category also fills _schedulesById.
    /// </summary>
    private readonly Dictionary<FeeScheduleCategory, List<FeeSchedule>> _schedulesByCategory = new();
    /// <summary>
    /// Holds null for ids that were not found, so a missing id is queried only once.
    /// </summary>
    private readonly Dictionary<Guid, FeeSchedule?> _schedulesById = new();
    /// <summary>
    /// Keyed by the schedule whose lines are read (the adopted one for non-Standard models) and the
    /// trimmed code; empty lists are cached too.
    /// </summary>
    private readonly Dictionary<(Guid, string), List<FeeScheduleLine>> _lines = new();
    /// <summary>
    /// Keyed by trimmed ZIP, ZIP mapping kind and year; a null (unmapped) answer is cached as well.
    /// </summary>
    private readonly Dictionary<(string, ZipGeoFsCategory, int?), string?> _geoCodes = new();

    public FeeScheduleSelectionService(IApplicationDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Empty result with a zero multiplier; the Custom case copies it with a with-expression and
    /// fills only category, state and rule multiplier.
    /// </summary>
    public static FeeScheduleSelectionResult None { get; } =
        new(Guid.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, new List<int>(), new List<int>(), 0m, string.Empty);

    public async Task<FeeScheduleSelectionResult> ResolveFeeScheduleAsync(
        FeeScheduleSelectionRequest request, CancellationToken cancellationToken = default)
    {
        // With neither Year nor ServiceDate, year stays null and FindScheduleAsync skips its year
        // filter.
        var year = request.Year ?? request.ServiceDate?.Year;
        // Calendar quarter of the service date: August gives (8 - 1) / 3 + 1 = 3, and December
        // gives 11 / 3 + 1 = 4.
        var quarter = request.Quarter ?? (request.ServiceDate is { } date ? (date.Month - 1) / 3 + 1 : null);

        _rules ??= await _context.FeeScheduleApplicabilityRules.AsNoTracking()
            .Where(r => r.IsActive)
            .OrderBy(r => r.SortOrder)
            .ToListAsync(cancellationToken);
        // The first fit wins, so a lower SortOrder takes precedence; among equal SortOrder values
        // the query's row order decides.
        var rule = _rules.FirstOrDefault(r => Fits(r, request));
        if (rule == null)
            return None;

        FeeSchedule? schedule = null;
        if (rule.PrimaryFeeScheduleId is { } primaryId)
        {
            // GetScheduleAsync does not filter by status, so the primary is dropped unless Active;
            // once kept, it is used without checks on year, quarter or geography.
            schedule = await GetScheduleAsync(primaryId, cancellationToken);
            if (schedule?.Status != FeeScheduleStatus.Active)
                schedule = null;
        }

        var applied = rule.FeeScheduleApplied;
        // A Custom rule never searches a category, so it reaches the Custom result below unless
        // its primary schedule was usable.
        if (schedule == null && applied != ApplicabilityFeeScheduleApplied.Custom)
            schedule = await FindScheduleAsync(ToCategory(applied), request, year, quarter, cancellationToken);
        // applied is overwritten so that a Custom fallback yields the Custom result; a fallback is
        // tried only when the rule's own category found nothing.
        if (schedule == null && applied != ApplicabilityFeeScheduleApplied.Custom && rule.FallbackFeeScheduleApplied is { } fallback)
        {
            applied = fallback;
            if (fallback != ApplicabilityFeeScheduleApplied.Custom)
                schedule = await FindScheduleAsync(ToCategory(fallback), request, year, quarter, cancellationToken);
        }

        if (schedule == null)
        {
            // Only a Custom outcome carries the rule multiplier and state; any other failure
            // returns the bare None.
            return applied == ApplicabilityFeeScheduleApplied.Custom
                ? None with { Category = CustomCategory, State = request.ServiceState ?? string.Empty, RuleMultiplierPct = rule.MultiplierPct }
                : None;
        }

        // The rule's MultiplierPct is passed through separately and is not applied to any fee
        // here; GetCptFeeAsync applies it only when it is given as the override.
        return new FeeScheduleSelectionResult(
            schedule.Id,
            schedule.ScheduleCode ?? string.Empty,
            schedule.Category.ToString(),
            schedule.State ?? string.Empty,
            schedule.GeoCode ?? string.Empty,
            schedule.BillingType.ToString(),
            schedule.Years,
            schedule.Quarters,
            schedule.MultiplierPct,
            schedule.FallbackCategory?.ToString() ?? string.Empty,
            rule.MultiplierPct);
    }

    /// <summary>
    /// The fee of the code for the given units: the schedule's own line (Standard), the adopted
    /// schedule's line (Adopt) or that times the schedule's multiplier (Multiply), then times the
    /// rule multiplier when one is passed. A line for one of the claim line's modifiers comes
    /// before one with no modifier, and a line for the ZIP before one with no ZIP. A code the
    /// schedule lacks is looked up in a schedule of its fallback category for the same state and
    /// years.
    /// </summary>
    public async Task<CptFeeResult> GetCptFeeAsync(
        Guid feeScheduleId, string cptHcpcs, string? modifier, string? zip, decimal? units, CancellationToken cancellationToken = default,
        decimal? ruleMultiplierPctOverride = null)
    {
        // Reads the schedule whatever its status, so an inactive schedule id still prices.
        var schedule = await GetScheduleAsync(feeScheduleId, cancellationToken);
        if (schedule == null)
            return new CptFeeResult(false, null, null, "Fee schedule not found.");

        var (line, modelFactor) = await FindLineAsync(schedule, cptHcpcs, modifier, zip, cancellationToken);
        var actualSchedule = schedule;
        string? fallbackCategory = null;
        // The fallback is used only when the schedule has no matching line and names a
        // FallbackCategory; its text is then reported even on success, telling the caller the fee
        // came from another schedule.
        if (line == null && schedule.FallbackCategory is { } fallback)
        {
            fallbackCategory = fallback.ToString();
            // Candidates are the fallback category's active schedules other than this one, with
            // the same state (two null states count as the same). Their years must overlap, or
            // either list must be empty. A schedule with the same GeoCode is ranked first, since
            // true sorts first when descending.
            var fallbackSchedule = (await GetSchedulesAsync(fallback, cancellationToken))
                .Where(s => s.Id != schedule.Id && Same(s.State, schedule.State)
                    && (schedule.Years.Count == 0 || s.Years.Count == 0 || s.Years.Intersect(schedule.Years).Any()))
                .OrderByDescending(s => Same(s.GeoCode, schedule.GeoCode))
                .FirstOrDefault();
            if (fallbackSchedule != null)
            {
                (line, modelFactor) = await FindLineAsync(fallbackSchedule, cptHcpcs, modifier, zip, cancellationToken);
                // The schedule code returned is that of the schedule the line came from, not the
                // one asked for.
                actualSchedule = fallbackSchedule;
            }
        }

        if (line == null)
            return new CptFeeResult(false, null, fallbackCategory, $"No fee for {cptHcpcs} in fee schedule {schedule.ScheduleCode}.");

        // Stored values multiply as they are, with no division by 100. A model factor of 1.5, no
        // rule override and 2 units give a factor of 3, so a 40.00 fee becomes 120.00. Null units
        // count as 1 and zero units give a zero fee.
        var factor = modelFactor * (ruleMultiplierPctOverride ?? 1m) * (units ?? 1m);
        var percentiles = new CptFeePercentiles(
            line.Fee50th * factor, line.Fee60th * factor, line.Fee70th * factor, line.Fee75th * factor,
            line.Fee80th * factor, line.Fee85th * factor, line.Fee90th * factor, line.Fee95th * factor);
        return new CptFeeResult(true, line.FeeAmount * factor, fallbackCategory, null, line.PctcIndicator, percentiles,
            actualSchedule.ScheduleCode);
    }

    private static bool Fits(FeeScheduleApplicabilityRule rule, FeeScheduleSelectionRequest request)
    {
        // Unlike the other criteria this one has no wildcard. A null on both sides matches, but an
        // empty rule value does not match a null request value, because Same compares "" with
        // null.
        if (!Same(rule.ResponsiblePayerEntityType, request.ResponsiblePayerEntityType))
            return false;
        if (rule.ResponsiblePlanType != null && rule.ResponsiblePlanType != request.ResponsiblePlanType)
            return false;
        if (!string.IsNullOrWhiteSpace(rule.PrimaryPayerEntityType) && !Same(rule.PrimaryPayerEntityType, request.PrimaryPayerEntityType))
            return false;
        if (rule.PrimaryPlanType != null && rule.PrimaryPlanType != request.PrimaryPlanType)
            return false;
        // Compares the enum's name with the request's text, ignoring case; NotApplicable matches
        // any participation.
        if (rule.ProviderParticipation != ProviderParticipation.NotApplicable
            && !Same(rule.ProviderParticipation.ToString(), request.ProviderParticipation))
            return false;
        if (!string.IsNullOrWhiteSpace(rule.State) && !Same(rule.State, request.ServiceState))
            return false;
        if (!string.IsNullOrWhiteSpace(rule.PlaceOfService) && !Same(rule.PlaceOfService, request.PlaceOfService))
            return false;
        // The rule names one modifier, which must be among the request's modifier codes.
        if (!string.IsNullOrWhiteSpace(rule.Modifier) && !ModifierCodes(request.Modifier).Contains(rule.Modifier.Trim(), StringComparer.OrdinalIgnoreCase))
            return false;
        // Both bounds are inclusive, and a request without a service date passes the date check.
        if (request.ServiceDate is { } date
            && ((rule.EffectiveStartDate is { } start && date < start) || (rule.EffectiveEndDate is { } end && date > end)))
            return false;
        return true;
    }

    private async Task<FeeSchedule?> FindScheduleAsync(
        FeeScheduleCategory category, FeeScheduleSelectionRequest request, int? year, int? quarter, CancellationToken cancellationToken)
    {
        // The kind of ZIP mapping follows the responsible plan type. Without a ZIP or a mapping,
        // geoCode is null, so Locality and Region schedules rank 0 and drop out.
        var geoCode = string.IsNullOrWhiteSpace(request.ServiceZip)
            ? null
            : await GetGeoCodeAsync(request.ServiceZip.Trim(), ToZipCategory(request.ResponsiblePlanType), year, cancellationToken);

        // Ranks 1 to 3 are a matching locality or region, then the service state, then national;
        // anything else is dropped. Ties go to the schedule with the latest listed year, and a
        // schedule with no years counts as 0. For example, with a 2024 service in mapped locality
        // L, a locality-L schedule beats a 2024 state schedule.
        return (await GetSchedulesAsync(category, cancellationToken))
            .Where(s => year == null || s.Years.Count == 0 || s.Years.Contains(year.Value))
            .Where(s => quarter == null || s.Quarters.Count == 0 || s.Quarters.Contains(quarter.Value))
            .Where(s => string.IsNullOrWhiteSpace(request.BillingType) || Same(s.BillingType.ToString(), request.BillingType))
            .Select(s => (Schedule: s, Rank: s.GeoType switch
            {
                FeeScheduleGeoType.Locality or FeeScheduleGeoType.Region when geoCode != null && Same(s.GeoCode, geoCode)
                    && (string.IsNullOrWhiteSpace(s.State) || Same(s.State, request.ServiceState)) => 1,
                FeeScheduleGeoType.State when Same(s.State, request.ServiceState) => 2,
                FeeScheduleGeoType.National => 3,
                _ => 0
            }))
            .Where(c => c.Rank > 0)
            .OrderBy(c => c.Rank)
            .ThenByDescending(c => c.Schedule.Years.Count == 0 ? 0 : c.Schedule.Years.Max())
            .Select(c => c.Schedule)
            .FirstOrDefault();
    }

    /// <summary>The schedule's line for the code with the factor its calculation model puts on the line's amounts.</summary>
    private async Task<(FeeScheduleLine? Line, decimal ModelFactor)> FindLineAsync(
        FeeSchedule schedule, string cptHcpcs, string? modifier, string? zip, CancellationToken cancellationToken)
    {
        // Adopt and Multiply both read the adopted schedule's lines, which the loaders include
        // with each schedule; a missing adopted schedule yields no line.
        var lineSchedule = schedule.CalculationModel == CalculationModel.Standard ? schedule : schedule.AdoptFeeSchedule;
        if (lineSchedule == null)
            return (null, 1m);

        // The code is trimmed here, and the column's citext type makes the database match ignore
        // case.
        var code = cptHcpcs.Trim();
        if (!_lines.TryGetValue((lineSchedule.Id, code), out var lines))
        {
            lines = await _context.FeeScheduleLines.AsNoTracking()
                .Where(l => l.FeeScheduleId == lineSchedule.Id && l.CptHcpcs == code)
                .ToListAsync(cancellationToken);
            _lines[(lineSchedule.Id, code)] = lines;
        }

        var modifiers = ModifierCodes(modifier);
        // A line whose ZIP or modifier is set but differs from the request's is excluded, and
        // blank ones act as defaults. ZIP ranks before modifier, so a ZIP-specific line with no
        // modifier beats a generic line with the claim's modifier. With a null request ZIP, only
        // lines with a blank ZIP remain.
        var line = lines
            .Select(l => (Line: l,
                ZipRank: string.IsNullOrWhiteSpace(l.Zip) ? 1 : Same(l.Zip, zip) ? 0 : -1,
                ModifierRank: string.IsNullOrWhiteSpace(l.Modifier) ? 1 : modifiers.Contains(l.Modifier.Trim(), StringComparer.OrdinalIgnoreCase) ? 0 : -1))
            .Where(c => c.ZipRank >= 0 && c.ModifierRank >= 0)
            .OrderBy(c => c.ZipRank)
            .ThenBy(c => c.ModifierRank)
            .Select(c => c.Line)
            .FirstOrDefault();
        // Only Multiply applies the schedule's own MultiplierPct; the factor comes from the
        // schedule passed in, not the adopted one.
        return (line, schedule.CalculationModel == CalculationModel.Multiply ? schedule.MultiplierPct : 1m);
    }

    private async Task<FeeSchedule?> GetScheduleAsync(Guid id, CancellationToken cancellationToken)
    {
        // Includes the adopted schedule because FindLineAsync needs it, and caches even a null
        // result.
        if (!_schedulesById.TryGetValue(id, out var schedule))
        {
            schedule = await _context.FeeSchedules.AsNoTracking()
                .Include(s => s.AdoptFeeSchedule)
                .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
            _schedulesById[id] = schedule;
        }
        return schedule;
    }

    private async Task<List<FeeSchedule>> GetSchedulesAsync(FeeScheduleCategory category, CancellationToken cancellationToken)
    {
        if (!_schedulesByCategory.TryGetValue(category, out var schedules))
        {
            // Only Active schedules are loaded, and only these can be found by category, including
            // fallback candidates.
            schedules = await _context.FeeSchedules.AsNoTracking()
                .Include(s => s.AdoptFeeSchedule)
                .Where(s => s.Category == category && s.Status == FeeScheduleStatus.Active)
                .ToListAsync(cancellationToken);
            _schedulesByCategory[category] = schedules;
            // TryAdd keeps any entry already cached by id, so both caches hold the same objects
            // where both have them.
            foreach (var schedule in schedules)
                _schedulesById.TryAdd(schedule.Id, schedule);
        }
        return schedules;
    }

    /// <summary>The geography of the newest active mapping of the ZIP for the kind of schedule, not after the service year.</summary>
    private async Task<string?> GetGeoCodeAsync(string zip, ZipGeoFsCategory category, int? year, CancellationToken cancellationToken)
    {
        if (!_geoCodes.TryGetValue((zip, category, year), out var geoCode))
        {
            // Only the year is bounded, so within the service year the latest quarter's mapping is
            // chosen whatever the service quarter. With no year, the newest active mapping of any
            // year is used.
            geoCode = await _context.ZipGeoMappings.AsNoTracking()
                .Where(m => m.Active && m.Zip == zip && m.FsCategory == category && (year == null || m.Year <= year))
                .OrderByDescending(m => m.Year)
                .ThenByDescending(m => m.Quarter)
                .Select(m => m.GeoCode)
                .FirstOrDefaultAsync(cancellationToken);
            _geoCodes[(zip, category, year)] = geoCode;
        }
        return geoCode;
    }

    /// <summary>
    /// Every other value maps to PFS; this class never passes Custom here.
    /// </summary>
    private static FeeScheduleCategory ToCategory(ApplicabilityFeeScheduleApplied applied) => applied switch
    {
        ApplicabilityFeeScheduleApplied.IPPS => FeeScheduleCategory.IPPS,
        ApplicabilityFeeScheduleApplied.OPPS => FeeScheduleCategory.OPPS,
        ApplicabilityFeeScheduleApplied.ASC => FeeScheduleCategory.ASC,
        _ => FeeScheduleCategory.PFS
    };

    /// <summary>
    /// A null or any other plan category uses the Medicare mapping.
    /// </summary>
    private static ZipGeoFsCategory ToZipCategory(PlanCategory? planCategory) => planCategory switch
    {
        PlanCategory.WorkersCompensation => ZipGeoFsCategory.Wc,
        PlanCategory.MotorVehicleAccident => ZipGeoFsCategory.Mva,
        _ => ZipGeoFsCategory.Medicare
    };

    /// <summary>The codes of an intake Modifiers cell, which may list several separated by commas, semicolons or spaces.</summary>
    public static IReadOnlyList<string> ModifierCodes(string? modifiers) =>
        string.IsNullOrWhiteSpace(modifiers)
            ? []
            : modifiers.Split([',', ';', ' ', '/'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Trims and ignores case. Null equals only null, while an empty or all-blank string equals
    /// another empty or all-blank string.
    /// </summary>
    internal static bool Same(string? a, string? b) =>
        string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
}

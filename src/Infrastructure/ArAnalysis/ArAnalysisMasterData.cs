/*
 * Loads one organization's payers, plans, rendering providers, facilities and participation
 * records into in-memory dictionaries keyed by normalized names, then answers per-row questions
 * from them with no further queries. LoadAsync must fill an instance before any lookup; a bare
 * instance answers null or false to everything. The lookups chain: Plan needs the row's payer from
 * Payer, and both participation checks need the row's plan from Plan. So a row with an unknown
 * payer or plan never counts as covered.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using static MeldaLix.Infrastructure.ArAnalysis.ArAnalysisPipelineService;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// The organization's payers, plans, rendering providers, facilities and their participations,
/// matched against intake rows by name (a payer or plan also by its aliases, split at commas or
/// semicolons), ignoring case and outer spaces. A row's payer is its primary payer and its plan the
/// primary plan under that payer. A participation counts when it is active, its status is known,
/// it names the row's payer and the row's plan or no plan, and its dates cover the date of service.
/// </summary>
public sealed class ArAnalysisMasterData
{
    /// <summary>
    /// PlanType holds the enum value's name as text. ProviderParticipationApplicable decides
    /// whether the provider participation stage checks rows of this plan.
    /// </summary>
    public sealed record PlanInfo(Guid Id, Guid PayerId, string? State, string? PlanIdPrefix, string PlanType, bool ProviderParticipationApplicable);

    /// <summary>
    /// A null PlanId covers every plan of the payer, and a null EffectiveFrom or EffectiveTo leaves
    /// that side of the date range open.
    /// </summary>
    private sealed record Participation(Guid PayerId, Guid? PlanId, DateTime? EffectiveFrom, DateTime? EffectiveTo);

    /// <summary>
    /// When two payers share a normalized name or alias, TryAdd lets the first one read keep it.
    /// </summary>
    private readonly Dictionary<string, Guid> _payers = new();
    /// <summary>
    /// Keyed by payer as well, so one plan name under two payers maps to two separate plans.
    /// </summary>
    private readonly Dictionary<(Guid PayerId, string Name), PlanInfo> _plans = new();
    /// <summary>
    /// Providers with the same normalized name share one list, because Add appends to an existing
    /// entry.
    /// </summary>
    private readonly Dictionary<string, List<Participation>> _providerParticipations = new();
    private readonly Dictionary<string, List<Participation>> _facilityParticipations = new();
    private readonly HashSet<string> _facilities = new();

    /// <summary>
    /// A blank payer name normalizes to an empty string, which Names never adds as a key, so it
    /// yields null.
    /// </summary>
    public Guid? Payer(ArIntakeRowDto row) => _payers.TryGetValue(Norm(row.PrimaryPayerName), out var id) ? id : null;

    public PlanInfo? Plan(ArIntakeRowDto row)
        => Payer(row) is { } payerId && _plans.TryGetValue((payerId, Norm(row.PrimaryPlanName)), out var plan) ? plan : null;

    public bool IsFacility(string name) => _facilities.Contains(Norm(name));

    public bool HasProviderParticipation(ArIntakeRowDto row) => Covers(_providerParticipations, row.RenderingProviderName, row);

    public bool HasFacilityParticipation(ArIntakeRowDto row) => Covers(_facilityParticipations, row.LocationName, row);

    private bool Covers(Dictionary<string, List<Participation>> participations, string name, ArIntakeRowDto row)
    {
        // Covers nothing when the row's plan is unknown or the name has no entry; a name whose
        // list is empty also ends up false below.
        if (Plan(row) is not { } plan || !participations.TryGetValue(Norm(name), out var list))
            return false;
        // A date of service that is missing or in none of the accepted formats turns off the date
        // test, so any participation for the payer and plan then counts.
        var dateOfService = ParseDate(row.DateOfService);
        return list.Any(p => p.PayerId == plan.PayerId
                             && (p.PlanId == null || p.PlanId == plan.Id)
                             && (dateOfService == null
                                 || ((p.EffectiveFrom == null || p.EffectiveFrom <= dateOfService)
                                     && (p.EffectiveTo == null || p.EffectiveTo >= dateOfService))));
    }

    public static async Task<ArAnalysisMasterData> LoadAsync(IApplicationDbContext context, Guid organizationId, CancellationToken cancellationToken)
    {
        var data = new ArAnalysisMasterData();

        var payers = await context.Payers.AsNoTracking()
            .Where(p => p.OrganizationId == organizationId)
            .Select(p => new { p.Id, p.PayerName, p.Aliases })
            .ToListAsync(cancellationToken);
        foreach (var payer in payers)
            foreach (var name in Names(payer.PayerName, payer.Aliases))
                data._payers.TryAdd(name, payer.Id);

        // Plans without a payer are left out, since every plan is keyed under its payer.
        var plans = await context.Plans.AsNoTracking()
            .Where(p => p.OrganizationId == organizationId && p.PayerId != null)
            .ToListAsync(cancellationToken);
        foreach (var plan in plans)
        {
            var info = new PlanInfo(plan.Id, plan.PayerId!.Value, plan.State, plan.PlanIdPrefix, plan.PlanType.ToString(), plan.ProviderParticipationApplicable);
            foreach (var name in Names(plan.PlanName, plan.Aliases))
                data._plans.TryAdd((info.PayerId, name), info);
        }

        var providers = await context.EntityProviders.AsNoTracking()
            .Where(p => p.OrganizationId == organizationId)
            .Select(p => new { p.Id, p.ProviderName })
            .ToListAsync(cancellationToken);
        // Rendering participations are not filtered by organization directly but by belonging to
        // one of this organization's providers.
        var providerIds = providers.Select(p => p.Id).ToList();
        var rendering = await context.RenderingProviderPlanParticipations.AsNoTracking()
            .Where(p => p.IsActive && p.ParticipationStatus != ParticipationStatus.UnknownOrNotVerified && providerIds.Contains(p.EntityProviderId))
            .Select(p => new { p.EntityProviderId, Participation = new Participation(p.PayerId, p.PlanId, p.EffectiveFrom, p.EffectiveTo) })
            .ToListAsync(cancellationToken);
        // Every provider gets an entry, even one with no participations, and same-named providers
        // pool their participations.
        foreach (var provider in providers)
            Add(data._providerParticipations, provider.ProviderName, rendering.Where(p => p.EntityProviderId == provider.Id).Select(p => p.Participation));

        var facilities = await context.Facilities.AsNoTracking()
            .Where(f => f.OrganizationId == organizationId)
            .Select(f => new { f.Id, f.Name })
            .ToListAsync(cancellationToken);
        var facilityParticipations = await context.FacilityPlanParticipations.AsNoTracking()
            .Where(p => p.OrganizationId == organizationId && p.IsActive && p.ParticipationStatus != ParticipationStatus.UnknownOrNotVerified)
            .Select(p => new { p.FacilityId, Participation = new Participation(p.PayerId, p.PlanId, p.EffectiveFrom, p.EffectiveTo) })
            .ToListAsync(cancellationToken);
        foreach (var facility in facilities)
        {
            // The name is registered even when the facility has no participations, so its rows are
            // still checked and flagged.
            data._facilities.Add(Norm(facility.Name));
            Add(data._facilityParticipations, facility.Name, facilityParticipations.Where(p => p.FacilityId == facility.Id).Select(p => p.Participation));
        }

        return data;
    }

    private static void Add(Dictionary<string, List<Participation>> participations, string name, IEnumerable<Participation> found)
    {
        var key = Norm(name);
        if (!participations.TryGetValue(key, out var list))
            participations[key] = list = [];
        list.AddRange(found);
    }

    /// <summary>
    /// Example: name " Alpha " with aliases "A1; Beta,," gives "alpha", "a1" and "beta". The empty
    /// pieces from doubled commas are dropped, while repeats are left for TryAdd to ignore.
    /// </summary>
    internal static IEnumerable<string> Names(string name, string? aliases)
        => new[] { name }.Concat((aliases ?? string.Empty).Split([',', ';']))
            .Select(Norm)
            .Where(n => n.Length > 0);
}

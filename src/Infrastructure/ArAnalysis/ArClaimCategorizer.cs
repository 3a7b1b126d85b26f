/*
 * Categorizes one intake row's claim against the session organization's master data, which
 * LoadAsync reads once into in-memory lookups keyed by normalized names. CategorizeAsync finds the
 * payer, then the plan under that payer, then the rendering provider's participation, and combines
 * them into an ArClaimCategory. Participation comes from stored participation records first and
 * from the session's user-entered map only when no record matches. The plan's share of an
 * out-of-network claim comes from ArMerCalculationService, so both use one rule.
 */
using System.Text.Json;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using static MeldaLix.Infrastructure.ArAnalysis.ArAnalysisPipelineService;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Categorizes a claim from its first intake line against the session organization's payers,
/// plans, entities and rendering provider participations, matched as the validation stages match
/// them: the primary payer by name or alias, the primary plan by name or alias under that payer,
/// ignoring case and outer spaces. The participation is that of an active participation of the
/// rendering provider with a known status naming the payer and the plan (before one naming no plan)
/// and covering the date of service, else the IN/OON the user gave for the provider, payer and plan
/// in the session's participation map. A commercial claim's sub-category is its participation.
/// </summary>
public class ArClaimCategorizer
{
    private readonly IApplicationDbContext _context;
    /// <summary>
    /// Lookups from the first call's session, kept and reused by every later call on this instance.
    /// </summary>
    private Data? _data;

    public ArClaimCategorizer(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<ArClaimCategory> CategorizeAsync(ARAnalysisSession session, ArIntakeRowDto row, DateTime? serviceDate, CancellationToken cancellationToken)
    {
        var data = _data ??= await LoadAsync(session, cancellationToken);
        var payer = data.Payers.GetValueOrDefault(Norm(row.PrimaryPayerName));
        var plan = payer == null ? null : data.Plans.GetValueOrDefault((payer.Id, Norm(row.PrimaryPlanName)));
        // With no matched plan, the payer's insurance sub-category stands in for the plan
        // category.
        var planCategory = plan?.PlanCategory ?? payer?.InsuranceSubCategory;

        ParticipationStatus? participation = null;
        if (payer != null)
        {
            // Sorting on PlanId == null puts false before true, so a record naming this plan wins
            // over a payer-wide one. For example, an OON record for the plan outranks an IN record
            // with no plan. A null service date skips the date check.
            participation = data.Participations
                .Where(p => p.ProviderName == Norm(row.RenderingProviderName) && p.PayerId == payer.Id
                    && (p.PlanId == null || p.PlanId == plan?.Id)
                    && (serviceDate == null || ((p.EffectiveFrom == null || p.EffectiveFrom <= serviceDate) && (p.EffectiveTo == null || p.EffectiveTo >= serviceDate))))
                .OrderBy(p => p.PlanId == null)
                .Select(p => (ParticipationStatus?)p.Status)
                .FirstOrDefault();
            // The map key is provider|payer|plan from the row's normalized names, looked up
            // ignoring case. Only IN and OON count; any other value leaves participation null. The
            // map is read only when a payer matched.
            participation ??= data.ParticipationMap.GetValueOrDefault($"{Norm(row.RenderingProviderName)}|{Norm(row.PrimaryPayerName)}|{Norm(row.PrimaryPlanName)}") switch
            {
                "IN" => ParticipationStatus.InNetwork,
                "OON" => ParticipationStatus.OutOfNetwork,
                _ => null
            };
        }

        // Only commercial claims get a sub-category and the IN/OON flags; other claims keep null
        // and false even when participation is known.
        var isCommercial = planCategory == PlanCategory.Commercial;
        // A null plan gives a factor of 1, so the whole MER counts.
        return new ArClaimCategory(
            payer?.PayerName ?? row.PrimaryPayerName,
            payer?.EntityType.ToString() ?? string.Empty,
            planCategory,
            isCommercial ? participation?.ToString() : null,
            isCommercial && participation == ParticipationStatus.InNetwork,
            isCommercial && participation == ParticipationStatus.OutOfNetwork,
            ArMerCalculationService.PlanResponsibilityFactor(plan),
            data.Entities.GetValueOrDefault(Norm(row.ClientEntityName)));
    }

    private async Task<Data> LoadAsync(ARAnalysisSession session, CancellationToken cancellationToken)
    {
        var organizationId = session.OrganizationId;
        var data = new Data();

        // TryAdd keeps the first payer loaded for a name or alias that two payers share.
        foreach (var payer in await _context.Payers.AsNoTracking().Where(p => p.OrganizationId == organizationId).ToListAsync(cancellationToken))
            foreach (var name in ArAnalysisMasterData.Names(payer.PayerName, payer.Aliases))
                data.Payers.TryAdd(name, payer);

        // Plans without a payer are left out, as the plan key needs a payer id.
        foreach (var plan in await _context.Plans.AsNoTracking().Where(p => p.OrganizationId == organizationId && p.PayerId != null).ToListAsync(cancellationToken))
            foreach (var name in ArAnalysisMasterData.Names(plan.PlanName, plan.Aliases))
                data.Plans.TryAdd((plan.PayerId!.Value, name), plan);

        foreach (var entity in await _context.Entities.AsNoTracking().Where(e => e.OrganizationId == organizationId).ToListAsync(cancellationToken))
            foreach (var name in new[] { entity.LegalName, entity.Dba }.Select(Norm).Where(n => n.Length > 0))
                data.Entities.TryAdd(name, entity.Id);

        // Inactive and unverified participations are left out here, so they never match. Provider
        // names are normalized after the rows are fetched, in memory.
        data.Participations.AddRange((await _context.RenderingProviderPlanParticipations.AsNoTracking()
                .Where(p => p.IsActive && p.ParticipationStatus != ParticipationStatus.UnknownOrNotVerified
                    && p.EntityProvider.OrganizationId == organizationId)
                .Select(p => new { p.EntityProvider.ProviderName, p.PayerId, p.PlanId, p.ParticipationStatus, p.EffectiveFrom, p.EffectiveTo })
                .ToListAsync(cancellationToken))
            .Select(p => new Participation(Norm(p.ProviderName), p.PayerId, p.PlanId, p.ParticipationStatus, p.EffectiveFrom, p.EffectiveTo)));

        if (!string.IsNullOrWhiteSpace(session.ProviderParticipationStatusMapJson))
        {
            // Values are trimmed and upper-cased so " in " counts as IN. JSON of null yields an
            // empty map.
            foreach (var (key, value) in JsonSerializer.Deserialize<Dictionary<string, string>>(session.ProviderParticipationStatusMapJson) ?? [])
                data.ParticipationMap.TryAdd(key, value.Trim().ToUpperInvariant());
        }
        return data;
    }

    private sealed record Participation(string ProviderName, Guid PayerId, Guid? PlanId, ParticipationStatus Status, DateTime? EffectiveFrom, DateTime? EffectiveTo);

    private sealed class Data
    {
        public Dictionary<string, Payer> Payers { get; } = new();
        public Dictionary<(Guid PayerId, string Name), Plan> Plans { get; } = new();
        public Dictionary<string, Guid> Entities { get; } = new();
        public List<Participation> Participations { get; } = new();
        public Dictionary<string, string> ParticipationMap { get; } = new(StringComparer.OrdinalIgnoreCase);
    }
}

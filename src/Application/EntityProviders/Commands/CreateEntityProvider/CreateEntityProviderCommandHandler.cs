using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.CreateEntityProvider;

/// <summary>
/// Org-scoped. Creates one EntityProvider per selected entity. Each entity must belong to the
/// current org (the selector only returns org-owned entities, but defend anyway).
/// </summary>
public class CreateEntityProviderCommandHandler
    : IRequestHandler<CreateEntityProviderCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public CreateEntityProviderCommandHandler(
        IApplicationDbContext context,
        ICurrentOrganizationIdProvider currentOrg)
    {
        _context = context;
        _currentOrg = currentOrg;
    }

    public async Task<Result<Guid>> Handle(CreateEntityProviderCommand request, CancellationToken cancellationToken)
    {
        var organizationId = _currentOrg.OrganizationId;

        // Credential-derived provider type + specialty rule.
        var (providerType, specialty, err) = ResolveSpecialty(request.Credential, request.PrimarySpecialty);
        if (err is not null) return Result<Guid>.Invalid(new ValidationError(err));

        // Materialized once so the same id set drives the ownership, remit and duplicate queries
        // below.
        var requestedIds = request.EntityIds.ToArray();

        var ownedIds = await _context.Entities
            .Where(e => requestedIds.Contains(e.Id) && e.OrganizationId == organizationId)
            .Select(e => e.Id)
            .ToListAsync(cancellationToken);

        // Guid.Empty is listed as invalid even when it somehow matched a row. Duplicate ids
        // collapse here, so each bad id is reported once.
        var missing = requestedIds.Except(ownedIds)
            .Union(requestedIds.Where(id => id == Guid.Empty))
            .ToList();

        if (missing.Count > 0)
        {
            return Result<Guid>.Invalid(new ValidationError(
                $"One or more selected entities are invalid: {string.Join(", ", missing)}"));
        }

        // Gate: at least one selected entity must have a remit/EDI mapping (TrizettoId).
        var countWithoutTrizetto = await _context.Entities
            .Where(e => requestedIds.Contains(e.Id) && e.OrganizationId == organizationId && e.TrizettoId == null)
            .CountAsync(cancellationToken);
        // Counts rows, not requested ids, so a repeated id inflates eligible. With ids A, A and A
        // unmapped, this gives 2 - 1 = 1.
        var eligible = requestedIds.Length - countWithoutTrizetto;
        if (eligible == 0)
        {
            return Result<Guid>.Invalid(new ValidationError(
                "All selected entities lack a remit mapping (Trizetto ID). An existing provider (NPI) must belong to at least one entity with remit mapped."));
        }

        // A provider record can't join an entity that already has one with the same NPI
        // (3-way match: NPI + group/atypical TIN + entity charge NPI). Different org's
        // provider with the same NPI is fine.
        var entityIds = ownedIds.ToArray();
        // Trimmed so the NPI stored on a new Provider matches the value used in the duplicate
        // queries.
        var requestedNpi = request.Npi.Trim();

        // Per-entity 3-way match: NPI + employer NPI (atypical TIN) + the entity's charge NPI (claim NPI).
        var entityClaimNpi = await _context.Entities
            .Where(e => entityIds.Contains(e.Id))
            .Select(e => new { e.Id, e.NpiNo })
            .ToDictionaryAsync(e => e.Id, e => e.NpiNo, cancellationToken);

        var pairs = (await _context.EntityProviders
            .Where(ep => entityIds.Contains(ep.EntityId) && ep.IsActive
                         && ep.Provider!.Npi == requestedNpi
                         && (request.EmployerNpi == null ? ep.EmployerNpi == null : ep.EmployerNpi == request.EmployerNpi))
            .Select(ep => new { ep.EntityId, ep.ProviderId })
            .ToListAsync(cancellationToken))
            .Select(p => (p.EntityId, p.ProviderId))
            .ToList();

        // A clash needs all three parts to match. Same NPI and employer NPI under an entity whose
        // NpiNo differs from ClaimNpi is allowed.
        var taken = pairs
            .Where(p => entityClaimNpi.TryGetValue(p.EntityId, out var entityNpi) && entityNpi == request.ClaimNpi)
            .ToList();

        if (taken.Count > 0)
        {
            return Result<Guid>.Invalid(new ValidationError(
                "One or more selected entities already have a provider record with this NPI and group/employer NPI."));
        }

        // Reuse the org's existing provider with the same NPI + employer NPI.
        // Source of truth is EntityProvider.OrganizationId, so join EntityProvider → Provider.
        var sameNpiInThisOrg = await _context.EntityProviders
            .Where(ep => ep.OrganizationId == organizationId
                         && ep.IsActive
                         && ep.Provider!.Npi == requestedNpi
                         && (request.EmployerNpi == null ? ep.EmployerNpi == null : ep.EmployerNpi == request.EmployerNpi))
            .Select(ep => ep.Provider)
            .FirstOrDefaultAsync(cancellationToken);

        // Iterates ownedIds, so duplicate requested ids are handled once per entity.
        for (int i = 0; i < entityIds.Length; i++)
        {
            var entityId = entityIds[i];
            Guid? providerId;

            // After the first new Provider is created, later iterations reuse it, so one Provider
            // is shared across all selected entities.
            if (sameNpiInThisOrg is not null)
            {
                providerId = sameNpiInThisOrg.Id;
            }
            else
            {
                var pid = Guid.NewGuid();

                // Do NOT set AuditableEntity fields; SaveChangesAsync stamps them.
                var provider = new Provider
                {
                    Id = pid,
                    Npi = requestedNpi,
                    Name = request.ProviderName.Trim(),
                    Ssn = request.Ssn,
                    Credential = request.Credential,
                    ProviderType = providerType,
                    PrimarySpecialty = specialty,
                    ActivatedDate = request.ActivatedDate,
                    RemitMisc = request.RemitMisc,
                    RemitType = request.RemitType,
                    DeactivatedDate = request.DeactivatedDate,
                    AdditionalNotes = request.AdditionalNotes,
                    IsActive = request.IsActive,
                    Taxonomies = [],
                };

                _context.Providers.Add(provider);
                // Appending to ownedIds is what makes the new provider id the returned value when
                // one is created.
                ownedIds.Add(pid);
                providerId = pid;
                sameNpiInThisOrg = provider;
            }

            // Looks up the link across all orgs, not only the current one. SingleOrDefault throws
            // if more than one row matches.
            var existing = await _context.EntityProviders
                .SingleOrDefaultAsync(
                    ep => ep.EntityId == entityId
                          && ep.Provider!.Id == providerId.Value
                          && ep.EmployerNpi == request.EmployerNpi,
                    cancellationToken);

            if (existing is not null)
            {
                // This entity has the pair under another org's entity-provider. Reject instead of
                // silently repointing that org's link.
                if (existing.OrganizationId != organizationId)
                {
                    return Result<Guid>.Invalid(new ValidationError(
                        $"Entity {entityId} already has a provider record with this NPI and group NPI owned by a different organization."));
                }

                // An existing same-org link is reactivated or updated rather than duplicated.
                existing.IsActive = request.IsActive;
                existing.ClaimNpiNo = request.ClaimNpi;
                continue;
            }

            var eid = Guid.NewGuid();
            var ep = new EntityProvider
            {
                Id = eid,
                EntityId = entityId,
                ProviderId = providerId.Value,
                ClaimNpiNo = request.ClaimNpi,
                ClaimNpiOname = request.ClaimNponame,
                EmployerNpi = request.EmployerNpi,
                EmployerNpiOname = request.EmployerNponame,
                EffectiveDate = DateOnly.FromDateTime(request.IsActive ? DateTime.UtcNow : request.DeactivatedDate ?? DateTime.UtcNow),
                Source = "manual-assign",
                IsPrimary = false,
                IsActive = request.IsActive,
            };

            _context.EntityProviders.Add(ep);
        }

        // One save covers every Provider and link, so a rejection inside the loop persists
        // nothing.
        await _context.SaveChangesAsync(cancellationToken);

        // When an existing provider is reused, this returns the first owned entity id, not a
        // provider id.
        return Result<Guid>.Success(ownedIds.FirstOrDefault());
    }

    /// <summary>
    /// Returns an error string instead of throwing so the caller can map it to an Invalid result.
    /// </summary>
    private static (ProviderType type, Specialty? specialty, string? error) ResolveSpecialty(
        ProviderCredential credential, Specialty? requested)
    {
        var type = ProviderCredentialInfo.GetProviderType(credential);
        var rule = ProviderCredentialInfo.Rule(credential);
        return rule switch
        {
            // Locked: credential implies specialty.
            SpecialtyRule.Locked => (type, ProviderCredentialInfo.DefaultSpecialty(credential), null),
            // Required: physicians need a user-chosen specialty.
            SpecialtyRule.Required when requested is null => (type, null, "Primary Specialty is required for the selected provider type."),
            _ => (type, requested, null),
        };
    }
}

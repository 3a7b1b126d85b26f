using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.CreateEntityProvider;

/// <summary>
/// Org-scoped. Creates one EntityProvider (or reuses the org's one with the same NPI) and links it
/// to each selected entity. Each entity must belong to the current org (the selector only returns
/// org-owned entities, but defend anyway).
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
        var organizationId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (organizationId is null)
            return Result<Guid>.Forbidden();

        // Credential-derived provider type + specialty rule.
        var (providerType, specialty, err) = ResolveSpecialty(request.Credential, request.PrimarySpecialty);
        if (err is not null) return Result<Guid>.Invalid(new ValidationError(err));

        // Materialized once so the same id set drives the ownership and duplicate queries below.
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

        // A provider record can't join an entity that already has one with the same NPI.
        var entityIds = ownedIds.ToArray();
        // Trimmed so the NPI stored on a new provider matches the value used in the duplicate
        // queries.
        var requestedNpi = request.Npi.Trim();

        var taken = await _context.EntityProviderLinks
            .AnyAsync(l => entityIds.Contains(l.EntityId) && l.EntityProvider.Npi == requestedNpi, cancellationToken);

        if (taken)
        {
            return Result<Guid>.Invalid(new ValidationError(
                "One or more selected entities already have a provider record with this NPI."));
        }

        // Reuse the org's existing provider with the same NPI, so one provider is shared across
        // its entities.
        var provider = await _context.EntityProviders
            .FirstOrDefaultAsync(p => p.OrganizationId == organizationId && p.Npi == requestedNpi, cancellationToken);

        if (provider is null)
        {
            // Do NOT set AuditableEntity fields; SaveChangesAsync stamps them.
            provider = new EntityProvider
            {
                Id = Guid.NewGuid(),
                OrganizationId = organizationId.Value,
                ProviderName = request.ProviderName.Trim(),
                Npi = requestedNpi,
                Ssn = request.Ssn,
                Credential = request.Credential,
                ProviderType = providerType,
                PrimarySpecialty = specialty,
                IsActive = request.IsActive,
            };

            _context.EntityProviders.Add(provider);
        }

        // Iterates ownedIds, so duplicate requested ids are handled once per entity.
        foreach (var entityId in entityIds)
        {
            _context.EntityProviderLinks.Add(new EntityProviderLink
            {
                Id = Guid.NewGuid(),
                OrganizationId = provider.OrganizationId,
                EntityId = entityId,
                EntityProviderId = provider.Id
            });
        }

        // One save covers the provider and every link.
        await _context.SaveChangesAsync(cancellationToken);

        return Result<Guid>.Success(provider.Id);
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

/*
 * Replaces a provider's details and its set of linked entities in one save. The handler validates
 * everything first: it checks that the provider exists, that the NPI is present, that the entity
 * IDs are unique and all exist, and that no other provider has the NPI. It also checks the
 * credential's specialty rule. Only then does it change the tracked provider and reconcile its
 * links, so any rejection leaves everything unchanged.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.UpdateEntityProvider;

public class UpdateEntityProviderCommandHandler : IRequestHandler<UpdateEntityProviderCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdateEntityProviderCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdateEntityProviderCommand request, CancellationToken cancellationToken)
    {
        var provider = await _context.EntityProviders
            .Include(p => p.EntityLinks)
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (provider == null)
            return Result.NotFound();

        // The trimmed NPI is used for both the duplicate check and SetNpi, so " 123 " and "123"
        // are treated as the same value.
        var npi = request.Npi?.Trim();
        if (string.IsNullOrEmpty(npi))
            return Result.Invalid(new ValidationError("Npi", "NPI is required."));

        // Distinct keeps first occurrences in order, so the sequences are equal only when there
        // are no repeats. For [X, Y, X], Distinct gives [X, Y], and the request is rejected.
        if (!request.EntityIds.Distinct().SequenceEqual(request.EntityIds))
            return Result.Invalid(new ValidationError("EntityIds", "Entity IDs must be unique."));

        // This array is reused for the existence count and for reconciliation. An empty array
        // passes the count (0 == 0), and reconciliation then removes every link.
        var entityIds = request.EntityIds.ToArray();
        var entityCount = await _context.Entities
            .CountAsync(e => entityIds.Contains(e.Id), cancellationToken);
        if (entityCount != entityIds.Length)
            return Result.Invalid(new ValidationError("EntityIds", "One or more entity IDs were not found."));

        // The provider's own row is excluded, so keeping its current NPI is not reported as a
        // duplicate.
        var duplicateNpi = await _context.EntityProviders
            .AnyAsync(p => p.Id != provider.Id && p.Npi == npi, cancellationToken);
        if (duplicateNpi)
            return Result.Invalid(new ValidationError("Npi", "A provider with this NPI already exists."));

        var (providerType, effectiveSpecialty, specialtyError) = ResolveSpecialty(request.Credential, request.PrimarySpecialty);
        if (specialtyError is not null)
            return Result.Invalid(new ValidationError("PrimarySpecialty", specialtyError));

        // Every check has already passed at this point, so these changes happen only for a valid
        // request.
        provider.SetNpi(npi);
        provider.SetSsn(request.Ssn);
        provider.SetStatus(request.IsActive);
        provider.Credential = request.Credential;
        provider.Update(request.ProviderName, providerType, effectiveSpecialty);

        // The link changes are only staged here. The single SaveChangesAsync below persists them
        // together with the provider changes.
        await ReconcileLinksAsync(provider, entityIds, cancellationToken);

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Removes links for entities that are no longer selected, and links any newly
    /// selected entities. Existing links for unchanged entities are left untouched.
    /// </summary>
    private async Task ReconcileLinksAsync(EntityProvider provider, Guid[] entityIds, CancellationToken cancellationToken)
    {
        // Links are loaded by provider ID, which gives tracked instances that RemoveRange can
        // delete.
        var existingLinks = await _context.EntityProviderLinks
            .Where(l => l.EntityProviderId == provider.Id)
            .ToListAsync(cancellationToken);

        var desired = entityIds.ToHashSet();

        // For existing links to {E1, E2} and a desired set of {E2, E3}, the link to E1 is removed.
        var toRemove = existingLinks.Where(l => !desired.Contains(l.EntityId)).ToList();
        if (toRemove.Count > 0)
            _context.EntityProviderLinks.RemoveRange(toRemove);

        var existingEntityIds = existingLinks.Select(l => l.EntityId).ToHashSet();

        // Continuing that example, only E3 is new, so one link is added and the link to E2 stays
        // as it was.
        foreach (var entityId in entityIds.Where(id => !existingEntityIds.Contains(id)))
        {
            _context.EntityProviderLinks.Add(new EntityProviderLink
            {
                Id = Guid.NewGuid(),
                OrganizationId = provider.OrganizationId,
                EntityId = entityId,
                EntityProviderId = provider.Id
            });
        }
    }

    /// <summary>
    /// Derives ProviderType from the credential and enforces the per-credential specialty rule.
    /// </summary>
    private static (ProviderType Type, Specialty? Specialty, string? Error) ResolveSpecialty(
        ProviderCredential credential, Specialty? requested)
    {
        // The provider type comes from the credential alone, whichever rule applies.
        var type = ProviderCredentialInfo.GetProviderType(credential);
        var rule = ProviderCredentialInfo.Rule(credential);

        // A Locked rule ignores the requested specialty. A Required rule rejects null. Any other
        // rule passes the request through, null included.
        return rule switch
        {
            SpecialtyRule.Locked => (type, ProviderCredentialInfo.DefaultSpecialty(credential), null),
            SpecialtyRule.Required when requested is null => (type, null, "Primary Specialty is required for the selected provider type."),
            _ => (type, requested, null)
        };
    }
}

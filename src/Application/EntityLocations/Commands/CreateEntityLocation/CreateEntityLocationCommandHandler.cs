/*
 * Creates a location for the caller's organization, links it to one or more entities and returns
 * the new location's id. Checks run in order and stop at the first failure: no current
 * organization gives Forbidden, an empty id list gives an error, a clashing name or POS code gives
 * Conflict, and any id not owned by the organization gives an error. Only after every check passes
 * are the location and one link per unique entity id added and then saved.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Commands.CreateEntityLocation;

public class CreateEntityLocationCommandHandler : IRequestHandler<CreateEntityLocationCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;
    /// <summary>
    /// Gives the organization the new location belongs to.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public CreateEntityLocationCommandHandler(IApplicationDbContext context, ICurrentOrganizationIdProvider currentOrg)
    {
        _context = context;
        _currentOrg = currentOrg;
    }

    public async Task<Result<Guid>> Handle(CreateEntityLocationCommand request, CancellationToken cancellationToken)
    {
        var organizationId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (organizationId is null)
            return Result<Guid>.Forbidden();

        // Duplicate ids are dropped first so the count check below compares against unique ids.
        var entityIds = request.EntityIds.Distinct().ToArray();

        if (entityIds.Length == 0)
            return Result<Guid>.Error("Select at least one entity.");

        // The name is trimmed before the uniqueness check and before it is stored, so " Lobby "
        // clashes with an existing "lobby".
        var name = request.LocationName.Trim();
        // A null, empty or whitespace-only POS code becomes null, which skips the POS clash check
        // below and stores no code.
        var posCode = string.IsNullOrWhiteSpace(request.PosCode) ? null : request.PosCode.Trim();

        // Name uniqueness is case-insensitive and scoped to the organization.
        var exists = await _context.EntityLocations.AnyAsync(
            l => l.OrganizationId == organizationId && l.LocationName.ToLower() == name.ToLower(),
            cancellationToken);
        if (exists)
            return Result<Guid>.Conflict($"A location named '{name}' already exists.");

        if (posCode is not null)
        {
            // As on update, the POS code is checked across all locations.
            var posCodeTaken = await _context.EntityLocations.AnyAsync(
                l => l.PosCode != null && l.PosCode.ToLower() == posCode.ToLower(),
                cancellationToken);
            if (posCodeTaken)
                return Result<Guid>.Conflict($"A location with POS code '{posCode}' already exists.");
        }

        // Counts the requested ids that exist in this organization; an id from another
        // organization or an unknown id is not counted.
        var validCount = await _context.Entities.CountAsync(
            e => entityIds.Contains(e.Id) && e.OrganizationId == organizationId,
            cancellationToken);
        // Example: ids {A, B} where B belongs to another organization gives a count of 1, not 2,
        // so the request fails and nothing is added.
        if (validCount != entityIds.Length)
            return Result<Guid>.Error("One or more entities are invalid for this organization.");

        // The id is set here rather than on save so the links below can point to location.Id
        // before anything is written.
        var location = new EntityLocation
        {
            Id = Guid.NewGuid(),
            OrganizationId = organizationId.Value,
            LocationName = name,
            LocationType = request.LocationType,
            PhysicalAddress = string.IsNullOrWhiteSpace(request.PhysicalAddress) ? null : request.PhysicalAddress.Trim(),
            PosCode = posCode,
            IsActive = request.IsActive
        };
        _context.EntityLocations.Add(location);

        foreach (var entityId in entityIds)
        {
            _context.EntityLocationLinks.Add(new EntityLocationLink
            {
                Id = Guid.NewGuid(),
                OrganizationId = location.OrganizationId,
                EntityId = entityId,
                EntityLocationId = location.Id
            });
        }

        // One save writes the location and its links together.
        await _context.SaveChangesAsync(cancellationToken);

        return Result<Guid>.Success(location.Id);
    }
}

/*
 * Updates an existing entity location and replaces its set of linked entities in one save. Handle
 * normalizes the input and runs its checks in order: a non-empty entity list, the location exists,
 * the name is unique, the POS code is unique, and the entities belong to the location's
 * organization. It returns an error result at the first failure, before anything is modified. Only
 * after all checks pass are the fields assigned and link changes staged by ReconcileLinksAsync on
 * the same context, so one SaveChangesAsync writes field and link changes together.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Commands.UpdateEntityLocation;

public class UpdateEntityLocationCommandHandler
    : IRequestHandler<UpdateEntityLocationCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdateEntityLocationCommandHandler(IApplicationDbContext context) =>
        _context = context;

    public async Task<Result> Handle(
        UpdateEntityLocationCommand request,
        CancellationToken cancellationToken)
    {
        // Duplicates are dropped here so the empty check and the later count comparison both work
        // on distinct ids; for example [A, A, B] becomes [A, B] with length 2.
        var entityIds = request.EntityIds.Distinct().ToArray();

        if (entityIds.Length == 0)
            return Result.Error("Select at least one entity.");

        var location = await _context.EntityLocations
            .Include(l => l.EntityLinks)
            .FirstOrDefaultAsync(l => l.Id == request.Id, cancellationToken);

        if (location is null)
            return Result.NotFound();

        var name = request.LocationName.Trim();
        // A blank or whitespace POS code is stored as null, which also skips the POS uniqueness
        // check below.
        var posCode = string.IsNullOrWhiteSpace(request.PosCode) ? null : request.PosCode.Trim();

        // Name uniqueness is case-insensitive and limited to the location's own organization, and
        // it excludes this location so keeping its current name passes.
        var exists = await _context.EntityLocations.AnyAsync(
            l => l.OrganizationId == location.OrganizationId
              && l.LocationName.ToLower() == name.ToLower()
              && l.Id != request.Id,
            cancellationToken);
        if (exists)
            return Result.Conflict($"A location named '{name}' already exists.");

        if (posCode is not null)
        {
            // Unlike the name check, this query has no organization filter, so the POS code is
            // compared against every other location.
            var posCodeTaken = await _context.EntityLocations.AnyAsync(
                l => l.PosCode != null
                  && l.PosCode.ToLower() == posCode.ToLower()
                  && l.Id != request.Id,
                cancellationToken);
            if (posCodeTaken)
                return Result.Conflict($"A location with POS code '{posCode}' already exists.");
        }

        // Any id that is unknown or belongs to another organization is not counted, so the count
        // falls short of entityIds.Length.
        var validCount = await _context.Entities.CountAsync(
            e => entityIds.Contains(e.Id)
              && e.OrganizationId == location.OrganizationId,
            cancellationToken);
        if (validCount != entityIds.Length)
            return Result.Error("One or more entities are invalid for this organization.");

        location.LocationName = name;
        location.LocationType = request.LocationType;
        location.PhysicalAddress = string.IsNullOrWhiteSpace(request.PhysicalAddress) ? null : request.PhysicalAddress.Trim();
        location.PosCode = posCode;
        location.IsActive = request.IsActive;

        // Link changes are only staged here; nothing is written until SaveChangesAsync.
        await ReconcileLinksAsync(location, entityIds, cancellationToken);

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Diffs the stored links against the requested ids: existing {A, B} with requested {B, C}
    /// removes A, adds C and leaves B untouched, so unchanged links keep their ids.
    /// </summary>
    private async Task ReconcileLinksAsync(
        EntityLocation location,
        Guid[] entityIds,
        CancellationToken cancellationToken)
    {
        var existing = await _context.EntityLocationLinks
            .Where(l => l.EntityLocationId == location.Id)
            .ToListAsync(cancellationToken);

        var desired = entityIds.ToHashSet();
        var toRemove = existing.Where(l => !desired.Contains(l.EntityId)).ToList();

        if (toRemove.Count > 0)
            _context.EntityLocationLinks.RemoveRange(toRemove);

        var existingEntityIds = existing.Select(l => l.EntityId).ToHashSet();

        foreach (var entityId in entityIds.Where(id => !existingEntityIds.Contains(id)))
        {
            _context.EntityLocationLinks.Add(new EntityLocationLink
            {
                Id = Guid.NewGuid(),
                OrganizationId = location.OrganizationId,
                EntityId = entityId,
                EntityLocationId = location.Id
            });
        }
    }
}

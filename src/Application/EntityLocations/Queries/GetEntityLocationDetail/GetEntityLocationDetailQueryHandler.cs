/*
 * Loads one entity location with its linked entities and returns it as a detail DTO, or NotFound
 * when the id matches nothing. The location is read without change tracking. The creator's display
 * name is looked up in a separate query, and the links are sorted by the entity's legal name.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocationDetail;

public class GetEntityLocationDetailQueryHandler
    : IRequestHandler<GetEntityLocationDetailQuery, Result<EntityLocationDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetEntityLocationDetailQueryHandler(IApplicationDbContext context) =>
        _context = context;

    public async Task<Result<EntityLocationDetailDto>> Handle(
        GetEntityLocationDetailQuery request,
        CancellationToken cancellationToken)
    {
        var location = await _context.EntityLocations
            .AsNoTracking()
            .Include(l => l.EntityLinks)
                .ThenInclude(el => el.Entity)
            .FirstOrDefaultAsync(l => l.Id == request.Id, cancellationToken);

        if (location is null)
            return Result.NotFound();

        string? createdByName = null;
        // CreatedBy is resolved only when it parses as a Guid; otherwise, or when no user matches,
        // CreatedByName stays null.
        if (!string.IsNullOrWhiteSpace(location.CreatedBy)
            && Guid.TryParse(location.CreatedBy, out var creatorId))
        {
            createdByName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        var links = location.EntityLinks
            .OrderBy(el => el.Entity.LegalName)
            .Select(el => new EntityLinkDto(el.EntityId, el.Entity.LegalName))
            .ToList();

        return Result.Success(new EntityLocationDetailDto(
            location.Id,
            links,
            location.LocationName,
            location.LocationType,
            location.PhysicalAddress,
            location.PosCode,
            location.IsActive)
        {
            CreatedAt = location.CreatedAt,
            UpdatedAt = location.UpdatedAt,
            CreatedByName = createdByName
        });
    }
}

/*
 * Loads one facility by id, together with its related entity, and answers NotFound when no row
 * matches. When the creator field parses as a Guid, a second query reads that user's name, falling
 * back to the email when the user name is blank. The facility, the entity's legal name and that
 * creator name are then mapped into a detail DTO that also carries the audit timestamps.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Facilities.Queries.GetFacilityDetail;

public class GetFacilityDetailQueryHandler : IRequestHandler<GetFacilityDetailQuery, Result<FacilityDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetFacilityDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<FacilityDetailDto>> Handle(GetFacilityDetailQuery request, CancellationToken cancellationToken)
    {
        // The Include loads Entity so that its LegalName can be read during mapping below; the
        // query is read-only, so nothing is tracked.
        var facility = await _context.Facilities
            .AsNoTracking()
            .Include(f => f.Entity)
            .FirstOrDefaultAsync(f => f.Id == request.Id, cancellationToken);

        if (facility == null)
        {
            return Result.NotFound();
        }

        string? creatorName = null;
        // A blank or non-Guid CreatedBy skips the lookup, and a Guid with no matching user also
        // leaves creatorName null.
        if (!string.IsNullOrWhiteSpace(facility.CreatedBy) && Guid.TryParse(facility.CreatedBy, out var creatorId))
        {
            creatorName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }
        
        // Map Entity to DTO
        return Result.Success(new FacilityDetailDto(
            facility.Id,
            facility.OrganizationId,
            facility.Name,
            facility.FacilityType,
            facility.AddressLine1,
            facility.AddressLine2,
            facility.ZipCode,
            facility.EntityId,
            facility.Entity.LegalName,
            facility.PosCode,
            facility.IsActive
        )
        {
            CreatedAt = facility.CreatedAt,
            UpdatedAt = facility.UpdatedAt,
            CreatedByName = creatorName
        });
    }
}

/*
 * Loads one entity by id without change tracking and returns NotFound when no row matches;
 * otherwise it maps the row into a detail DTO. When the row's CreatedBy string parses as a GUID, a
 * second query resolves that user's display name, so a request makes at most two database round
 * trips.
 */
namespace MeldaLix.Application.Entities.Queries.GetEntityDetail;

using MeldaLix.Application.Common.Interfaces;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

public class GetEntityDetailQueryHandler : IRequestHandler<GetEntityDetailQuery, Result<EntityDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetEntityDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<EntityDetailDto>> Handle(GetEntityDetailQuery request, CancellationToken cancellationToken)
    {
        var entity = await _context.Entities
            .AsNoTracking()
            .FirstOrDefaultAsync(e => e.Id == request.Id, cancellationToken);

        if (entity is null) return Result.NotFound();

        string? creatorUserName = null;
        // CreatedBy is held as a string, so a blank or non-GUID value skips the user lookup and
        // CreatedByName stays null.
        if (!string.IsNullOrWhiteSpace(entity.CreatedBy) && Guid.TryParse(entity.CreatedBy, out var creatorId))
        {
            creatorUserName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        return Result.Success(new EntityDetailDto(
            entity.Id,
            entity.OrganizationId,
            entity.LegalName,
            entity.Dba,
            entity.GroupNpi,
            entity.TaxId,
            entity.Type,
            entity.Specialties,
            entity.StateLicensedFacilityType,
            entity.OtherTypeDescription,
            entity.Status,
            entity.ContactName,
            entity.ContactRole,
            entity.ContactEmail,
            entity.ContactPhone)
        {
            CreatedAt = entity.CreatedAt,
            UpdatedAt = entity.UpdatedAt,
            CreatedByName = creatorUserName
        });
    }
}

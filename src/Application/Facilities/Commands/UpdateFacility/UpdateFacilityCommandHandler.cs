/*
 * Updates an existing facility in place: it validates the required text, then loads the facility
 * and the newly referenced entity. The entity must share the facility's organization. Trimmed
 * request values are then copied over every editable field and saved.
 */
using Ardalis.GuardClauses;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Facilities.Commands.UpdateFacility;

public class UpdateFacilityCommandHandler : IRequestHandler<UpdateFacilityCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdateFacilityCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdateFacilityCommand request, CancellationToken cancellationToken)
    {
        // The guards run before any database query, so a blank name or type throws without
        // touching the store.
        Guard.Against.NullOrWhiteSpace(request.Name, nameof(request.Name));
        Guard.Against.NullOrWhiteSpace(request.FacilityType, nameof(request.FacilityType));

        var facility = await _context.Facilities
            .FirstOrDefaultAsync(f => f.Id == request.Id, cancellationToken);
        if (facility is null)
            return Result.NotFound();

        // A missing facility and a missing business unit both return the same NotFound result, so
        // a caller cannot tell which id was unknown. As on create, the unit must belong to the
        // facility's organization.
        var entity = await _context.Entities.FirstOrDefaultAsync(e => e.Id == request.EntityId, cancellationToken);
        if (entity is null)
            return Result.NotFound();
        // The comparison uses the stored facility's organization, not a value from the request,
        // and OrganizationId is never reassigned, so an update cannot move a facility across
        // organizations.
        if (entity.OrganizationId != facility.OrganizationId)
            return Result.Invalid(new List<ValidationError> { new("Entity does not belong to the current organization.") });

        // Every field is overwritten, so a null optional field in the request clears the stored
        // value instead of leaving it unchanged.
        facility.Name = request.Name.Trim();
        facility.FacilityType = request.FacilityType.Trim();
        facility.AddressLine1 = request.AddressLine1?.Trim();
        facility.AddressLine2 = request.AddressLine2?.Trim();
        facility.ZipCode = request.ZipCode?.Trim();
        facility.EntityId = request.EntityId;
        facility.PosCode = request.PosCode?.Trim();
        facility.IsActive = request.IsActive;

        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}

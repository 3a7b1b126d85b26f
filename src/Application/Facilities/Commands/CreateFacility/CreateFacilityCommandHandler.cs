/*
 * Creates a facility: it checks the required text fields, loads the referenced entity, and rejects
 * that entity when it is missing or owned by another organization. It then saves a new record with
 * trimmed text and returns the generated id.
 */
using Ardalis.GuardClauses;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Facilities.Commands.CreateFacility;

public class CreateFacilityCommandHandler : IRequestHandler<CreateFacilityCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;

    public CreateFacilityCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<Guid>> Handle(CreateFacilityCommand request, CancellationToken cancellationToken)
    {
        // These guards throw instead of returning a Result, and they ensure the Trim calls below
        // never see null.
        Guard.Against.NullOrWhiteSpace(request.Name, nameof(request.Name));
        Guard.Against.NullOrWhiteSpace(request.FacilityType, nameof(request.FacilityType));

        var entity = await _context.Entities
            .FirstOrDefaultAsync(e => e.Id == request.EntityId, cancellationToken);
        if (entity is null)
            return Result.NotFound();
        // Ownership is checked against the organization in the request, so a facility cannot point
        // at another organization's entity.
        if (entity.OrganizationId != request.OrganizationId)
            return Result.Invalid(new List<ValidationError> { new("Entity does not belong to the current organization.") });

        // The id is set here so it is known before saving. Absent optional fields stay null, while
        // all-whitespace ones become empty strings.
        var facility = new Facility
        {
            Id = Guid.NewGuid(),
            OrganizationId = request.OrganizationId,
            Name = request.Name.Trim(),
            FacilityType = request.FacilityType.Trim(),
            AddressLine1 = request.AddressLine1?.Trim(),
            AddressLine2 = request.AddressLine2?.Trim(),
            ZipCode = request.ZipCode?.Trim(),
            EntityId = request.EntityId,
            PosCode = request.PosCode?.Trim(),
            IsActive = request.IsActive
        };

        _context.Facilities.Add(facility);
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success(facility.Id);
    }
}

/*
 * Creates an Entity under an existing organization and returns its new id in a Result. Handle
 * guards the three required strings, returns NotFound when the organization key has no match, and
 * otherwise builds the entity from trimmed request values, adds it and saves before returning the
 * id.
 */
using Ardalis.GuardClauses;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Entities.Commands.CreateEntity;

public class CreateEntityCommandHandler : IRequestHandler<CreateEntityCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;

    public CreateEntityCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<Guid>> Handle(CreateEntityCommand request, CancellationToken cancellationToken)
    {
        // These throw rather than return a failed Result, so a blank value surfaces as an
        // exception; they also let the Trim calls below run on these three fields without null
        // checks.
        Guard.Against.NullOrWhiteSpace(request.LegalName, nameof(request.LegalName));
        Guard.Against.NullOrWhiteSpace(request.GroupNpi, nameof(request.GroupNpi));
        Guard.Against.NullOrWhiteSpace(request.TaxId, nameof(request.TaxId));

        var organization = await _context.Organizations
            .FindAsync(new object[] { request.OrganizationId }, cancellationToken);

        // Returning here means nothing has been added to the context, so a missing organization
        // leaves no partial write.
        if (organization == null)
            return Result.NotFound();
            
        // Type-specific fields are kept only for their matching type: specialties for MedicalPractice,
        // facility type for StateLicensedFacility, description for Other; everything else is
        // stored empty or null.
        var entity = new Entity
        {
            Id = Guid.NewGuid(),
            OrganizationId = request.OrganizationId,
            LegalName = request.LegalName.Trim(),
            Dba = request.Dba?.Trim(),
            GroupNpi = request.GroupNpi.Trim(),
            TaxId = request.TaxId.Trim(),
            Type = request.Type,
            Specialties = request.Type != EntityType.MedicalPractice
                ? new List<Specialty>()
                : request.Specialties ?? new List<Specialty>(),
            StateLicensedFacilityType = request.Type == EntityType.StateLicensedFacility
                ? request.StateLicensedFacilityType?.Trim()
                : null,
            OtherTypeDescription = request.Type == EntityType.Other
                ? request.OtherTypeDescription?.Trim()
                : null,
            Status = request.Status,
            ContactName = request.ContactName?.Trim(),
            ContactRole = request.ContactRole?.Trim(),
            ContactEmail = request.ContactEmail?.Trim(),
            ContactPhone = request.ContactPhone?.Trim()
        };

        _context.Entities.Add(entity);
        // The id comes from Guid.NewGuid, not the database, so it is already set when Add runs;
        // saving before returning means the caller only receives ids of stored rows.
        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success(entity.Id);
    }
}

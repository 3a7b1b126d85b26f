/*
 * Updates a stored entity from a command. It checks the three required text fields, loads the
 * entity and the organization it should belong to, copies trimmed request values onto it, and
 * saves. If either record is missing, it returns NotFound before changing any field, so nothing is
 * written.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Ardalis.GuardClauses;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Entities.Commands.UpdateEntity;

public class UpdateEntityCommandHandler : IRequestHandler<UpdateEntityCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdateEntityCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdateEntityCommand request, CancellationToken cancellationToken)
    {
        // These guards throw instead of returning a failed Result. They also let the later Trim
        // calls on these three fields run without null checks.
        Guard.Against.NullOrWhiteSpace(request.LegalName, nameof(request.LegalName));
        Guard.Against.NullOrWhiteSpace(request.GroupNpi, nameof(request.GroupNpi));
        Guard.Against.NullOrWhiteSpace(request.TaxId, nameof(request.TaxId));

        var entity = await _context.Entities
            .FirstOrDefaultAsync(e => e.Id == request.Id, cancellationToken);

        // The organization lookup returns the same NotFound, so a caller cannot tell whether the
        // entity id or the organization id was wrong.
        if (entity is null)
        {
            return Result.NotFound();
        }

        // FindAsync takes the key values as an object array; here that is a single organization
        // id.
        var organization = await _context.Organizations.FindAsync([request.OrganizationId], cancellationToken);
        if (organization is null)
        {
            return Result.NotFound();
        }

        entity.LegalName = request.LegalName.Trim();
        // Optional fields keep null as null. A whitespace-only value trims to an empty string
        // instead, so "  " is stored as "".
        entity.Dba = request.Dba?.Trim();
        entity.GroupNpi = request.GroupNpi.Trim();
        entity.TaxId = request.TaxId.Trim();
        entity.Type = request.Type;
        // Only medical practices keep the incoming specialties; every other type clears the field.
        entity.Specialties = request.Type == EntityType.MedicalPractice
            ? request.Specialties ?? []
            : [];
        // Clear conditional fields when the type doesn't use them
        entity.StateLicensedFacilityType = request.Type == EntityType.StateLicensedFacility
            ? request.StateLicensedFacilityType?.Trim()
            : null;
        entity.OtherTypeDescription = request.Type == EntityType.Other
            ? request.OtherTypeDescription?.Trim()
            : null;
        entity.Status = request.Status;
        entity.ContactName = request.ContactName?.Trim();
        entity.ContactRole = request.ContactRole?.Trim();
        entity.ContactEmail = request.ContactEmail?.Trim();
        entity.ContactPhone = request.ContactPhone?.Trim();
        // This line runs only after the organization lookup above succeeded, so this path never
        // points the entity at a missing organization.
        entity.OrganizationId = request.OrganizationId;

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}

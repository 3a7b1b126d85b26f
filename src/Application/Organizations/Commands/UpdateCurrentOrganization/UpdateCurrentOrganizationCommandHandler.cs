/*
 * Applies a partial update to the organization tied to a given user. The user is looked up by id
 * first, then the organization is found through the user's OrganizationId or, when that is empty,
 * as the organization whose primary administrator is this user. If either lookup finds nothing,
 * NotFound is returned and nothing is saved. Otherwise each non-null request field is copied onto
 * the tracked organization and all changes are written in one save. A null field means "leave
 * unchanged", so this command cannot clear a field back to null.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Organizations.Commands.UpdateCurrentOrganization;

public class UpdateCurrentOrganizationCommandHandler : IRequestHandler<UpdateCurrentOrganizationCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdateCurrentOrganizationCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdateCurrentOrganizationCommand request, CancellationToken cancellationToken)
    {
        // 1. Resolve the user
        var user = await _context.Users
            .FirstOrDefaultAsync(u => u.Id == request.UserId, cancellationToken);

        // A missing user and a missing organization both return a bare NotFound, so the caller
        // cannot tell the two cases apart from the result alone.
        if (user is null)
        {
            return Result.NotFound();
        }

        // 2. Find the organization
        Domain.Entities.Organization? organization;

        // When OrganizationId is set, only that organization is tried, and the administrator
        // fallback is skipped even if that id matches no row, so a stale id ends in NotFound.
        if (user.OrganizationId.HasValue)
        {
            organization = await _context.Organizations
                .FirstOrDefaultAsync(o => o.Id == user.OrganizationId.Value, cancellationToken);
        }
        else
        {
            // Fallback: The admin might not have OrganizationId assigned directly.
            // Check if this user is the PrimaryAdministratorUserId of an organization.
            organization = await _context.Organizations
                .FirstOrDefaultAsync(o => o.PrimaryAdministratorUserId == user.Id, cancellationToken);
        }

        if (organization is null)
        {
            return Result.NotFound();
        }

        // 3. Apply updates only for non-null fields
        if (request.Name is not null)
            organization.Name = request.Name;

        // PrimaryAdministratorUserId is nullable and checked with HasValue, and changing it also
        // changes which organization the fallback lookup finds for users without an
        // OrganizationId.
        if (request.PrimaryAdministratorUserId.HasValue)
            organization.PrimaryAdministratorUserId = request.PrimaryAdministratorUserId;

        // An empty string is not null, so it overwrites the stored value, and only null skips a
        // field.
        if (request.DefaultTimeZone is not null)
            organization.DefaultTimeZone = request.DefaultTimeZone;

        if (request.SystemDateFormat is not null)
            organization.SystemDateFormat = request.SystemDateFormat;

        if (request.SystemTimeFormat is not null)
            organization.SystemTimeFormat = request.SystemTimeFormat;

        if (request.LogoUrl is not null)
            organization.LogoUrl = request.LogoUrl;

        // Extended Profile Fields
        if (request.Industry is not null)
            organization.Industry = request.Industry;

        if (request.NumberOfEmployees is not null)
            organization.NumberOfEmployees = request.NumberOfEmployees;

        if (request.PhoneNumber is not null)
            organization.PhoneNumber = request.PhoneNumber;

        if (request.PrimaryAddress is not null)
            organization.PrimaryAddress = request.PrimaryAddress;

        if (request.City is not null)
            organization.City = request.City;

        if (request.State is not null)
            organization.State = request.State;

        if (request.ZipCode is not null)
            organization.ZipCode = request.ZipCode;

        if (request.Country is not null)
            organization.Country = request.Country;

        if (request.CompanyOverviewWebsite is not null)
            organization.CompanyOverviewWebsite = request.CompanyOverviewWebsite;

        if (request.AdminFirstName is not null)
            organization.AdminFirstName = request.AdminFirstName;

        if (request.AdminLastName is not null)
            organization.AdminLastName = request.AdminLastName;

        if (request.AdminJobTitle is not null)
            organization.AdminJobTitle = request.AdminJobTitle;

        if (request.AdminPhone is not null)
            organization.AdminPhone = request.AdminPhone;

        if (request.AdminEmail is not null)
            organization.AdminEmail = request.AdminEmail;

        // 4. Save changes
        await _context.SaveChangesAsync(cancellationToken);

        // All assignments above go to the tracked entity and are written in the single save, and
        // Success carries no value.
        return Result.Success();
    }
}

/*
 * Builds the profile of the calling user's organization. It loads the user and finds the
 * organization by the user's organization id or, failing that, by the user being its primary
 * administrator. If either lookup finds nothing, it returns NotFound. A stored logo reference is
 * turned into a URL by the file storage service, administrator contact details are resolved
 * separately, and everything is flattened into one profile DTO. Every read uses AsNoTracking, so
 * no entities are tracked by the context.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Organizations.Queries.GetCurrentOrganization;

public class GetCurrentOrganizationQueryHandler
    : IRequestHandler<GetCurrentOrganizationQuery, Result<OrganizationProfileDto>>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;

    public GetCurrentOrganizationQueryHandler(
        IApplicationDbContext context,
        IFileStorageService fileStorage
    )
    {
        _context = context;
        _fileStorage = fileStorage;
    }

    public async Task<Result<OrganizationProfileDto>> Handle(
        GetCurrentOrganizationQuery request,
        CancellationToken cancellationToken
    )
    {
        // Locate the user's organization, directly or as its primary administrator.
        var user = await _context.Users.AsNoTracking()
            .FirstOrDefaultAsync(u => u.Id == request.UserId, cancellationToken);
        if (user is null)
            return Result.NotFound();

        Organization? org;
        // The membership id takes precedence, so a user who belongs to one organization but
        // administers another gets the one they belong to.
        if (user.OrganizationId.HasValue)
        {
            org = await _context.Organizations.AsNoTracking()
                .FirstOrDefaultAsync(o => o.Id == user.OrganizationId.Value, cancellationToken);
        }
        else
        {
            // No ordering is applied, so if several organizations name this user as primary
            // administrator, the match is whichever row the database returns first.
            org = await _context.Organizations.AsNoTracking()
                .FirstOrDefaultAsync(o => o.PrimaryAdministratorUserId == user.Id, cancellationToken);
        }

        if (org is null)
            return Result.NotFound();

        string? logoUrl = null;
        // Null, empty or whitespace logo values skip the storage call and leave the URL null.
        if (!string.IsNullOrWhiteSpace(org.LogoUrl))
        {
            logoUrl = await _fileStorage.GetUrlAsync(org.LogoUrl, cancellationToken: cancellationToken);
        }

        var admin = await ResolveAdministratorAsync(org, cancellationToken);

        return Result.Success(
            new OrganizationProfileDto(
                org.Id,
                org.Name,
                org.IsActive,
                org.PrimaryAdministratorUserId?.ToString(),
                org.DefaultTimeZone,
                org.SystemDateFormat,
                org.SystemTimeFormat,
                logoUrl,
                org.Industry,
                org.NumberOfEmployees,
                org.PhoneNumber,
                org.PrimaryAddress,
                org.City,
                org.State,
                org.ZipCode,
                org.Country,
                org.CompanyOverviewWebsite,
                admin.FirstName,
                admin.LastName,
                admin.JobTitle,
                admin.Phone,
                admin.Email
            )
        );
    }

    /// <summary>
    /// Resolves the primary-administrator contact details, preferring the
    /// administrator's user and role records and falling back to the details stored on the organization.
    /// </summary>
    private async Task<AdminContact> ResolveAdministratorAsync(
        Organization org,
        CancellationToken cancellationToken
    )
    {
        var fallback = new AdminContact(
            org.AdminFirstName,
            org.AdminLastName,
            org.AdminJobTitle,
            org.AdminPhone,
            org.AdminEmail
        );

        // Without an administrator user id, the contact details stored on the organization are
        // returned as they are.
        if (!org.PrimaryAdministratorUserId.HasValue)
            return fallback;

        var admin = await _context
            .Users.AsNoTracking()
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(u => u.Id == org.PrimaryAdministratorUserId.Value, cancellationToken);

        if (admin is null)
            return fallback;

        // Example: "Ana  Maria Lopez" splits to ["Ana","Maria","Lopez"], giving first name "Ana"
        // and last name "Maria Lopez". A single word gives a null last name, and a null or blank
        // UserName gives both names null.
        var nameParts = (admin.UserName ?? string.Empty)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        string? firstName = nameParts.Length > 0 ? nameParts[0] : null;
        string? lastName = nameParts.Length > 1 ? string.Join(' ', nameParts.Skip(1)) : null;

        // The role name fills the job-title slot. With no role id, or no matching role row, the
        // job title stays null rather than using the organization's stored title.
        string? roleName = null;
        if (admin.RoleId.HasValue)
        {
            var role = await _context
                .Roles.AsNoTracking()
                .IgnoreQueryFilters()
                .FirstOrDefaultAsync(r => r.Id == admin.RoleId.Value, cancellationToken);
            roleName = role?.Name;
        }

        // Once the user record is found, no fallback field is used, even where the user's own
        // values are null.
        return new AdminContact(firstName, lastName, roleName, admin.Phone, admin.Email);
    }

    private sealed record AdminContact(
        string? FirstName,
        string? LastName,
        string? JobTitle,
        string? Phone,
        string? Email
    );
}

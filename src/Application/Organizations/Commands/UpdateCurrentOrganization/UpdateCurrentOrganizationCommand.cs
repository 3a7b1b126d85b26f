/*
 * MediatR request carrying an organization's settings plus optional profile and administrator
 * contact details; it is answered with an Ardalis Result, which reports success or failure but
 * carries no value.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Organizations.Commands.UpdateCurrentOrganization;

/// <summary>
/// The first seven parameters must be passed, although PrimaryAdministratorUserId may be null; the
/// fourteen optional strings default to null.
/// </summary>
public record UpdateCurrentOrganizationCommand(
    Guid UserId,
    string Name,
    Guid? PrimaryAdministratorUserId,
    string DefaultTimeZone,
    string SystemDateFormat,
    string SystemTimeFormat,
    string LogoUrl,
    string? Industry = null,
    string? NumberOfEmployees = null,
    string? PhoneNumber = null,
    string? PrimaryAddress = null,
    string? City = null,
    string? State = null,
    string? ZipCode = null,
    string? Country = null,
    string? CompanyOverviewWebsite = null,
    string? AdminFirstName = null,
    string? AdminLastName = null,
    string? AdminJobTitle = null,
    string? AdminPhone = null,
    string? AdminEmail = null) : IRequest<Result>;

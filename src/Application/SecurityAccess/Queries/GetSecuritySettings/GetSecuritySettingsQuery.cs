/*
 * Asks for one organization's security settings, wrapped in a Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.SecurityAccess.Queries.GetSecuritySettings;

public record GetSecuritySettingsQuery(Guid OrganizationId) : IRequest<Result<SecuritySettingsDto>>;

/*
 * Asks for one organization's users for the security screen, with optional search text.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.SecurityAccess.Queries.GetSecurityUsers;

public record GetSecurityUsersQuery(Guid OrganizationId, string? Search = null) : IRequest<Result<List<SecurityUserDto>>>;

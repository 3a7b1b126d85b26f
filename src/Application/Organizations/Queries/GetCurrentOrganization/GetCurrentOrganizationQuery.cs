using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Organizations.Queries.GetCurrentOrganization;

/// <summary>
/// The organization profile of the given user: their own organization, else the one they are the
/// primary administrator of.
/// </summary>
public record GetCurrentOrganizationQuery(Guid UserId) : IRequest<Result<OrganizationProfileDto>>;

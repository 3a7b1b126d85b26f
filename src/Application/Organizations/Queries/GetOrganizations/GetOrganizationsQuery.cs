/*
 * MediatR request for one paginated list of organization DTOs, defaulting to page 1 of size 10.
 */
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Organizations.Queries.GetOrganizations;

public record GetOrganizationsQuery(
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<OrganizationDto>>;

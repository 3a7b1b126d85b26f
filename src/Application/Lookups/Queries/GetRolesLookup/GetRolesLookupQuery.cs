using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetRolesLookup;

/// <summary>
/// Lookup: roles, company-wide when <paramref name="OrganizationId"/> is null,
/// scoped to a single practice when set.
/// </summary>
public record GetRolesLookupQuery(Guid? OrganizationId = null) : IRequest<List<LookupDto>>;

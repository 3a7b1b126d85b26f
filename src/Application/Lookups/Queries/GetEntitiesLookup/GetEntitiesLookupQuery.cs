using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetEntitiesLookup;

public record EntityLookupDto(Guid Id, string LegalName);

/// <summary>
/// A null OrganizationId leaves the entity list unnarrowed by organization.
/// </summary>
public record GetEntitiesLookupQuery(Guid? OrganizationId = null) : IRequest<List<EntityLookupDto>>;

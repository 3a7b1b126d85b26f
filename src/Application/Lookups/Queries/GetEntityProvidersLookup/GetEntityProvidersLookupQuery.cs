using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetEntityProvidersLookup;

/// <summary>
/// EntityId is the first entity the provider is linked to, or empty when it has none.
/// </summary>
public record EntityProviderLookupDto(Guid Id, string ProviderName, Guid EntityId);

/// <summary>
/// A null EntityId lists every provider.
/// </summary>
public record GetEntityProvidersLookupQuery(Guid? EntityId = null) : IRequest<List<EntityProviderLookupDto>>;

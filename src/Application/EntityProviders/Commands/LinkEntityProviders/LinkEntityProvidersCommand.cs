using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityProviders.Commands.LinkEntityProviders;

/// <summary>
/// Attaches several existing providers to one entity; success carries the number of links made.
/// </summary>
public record LinkEntityProvidersCommand(Guid EntityId, List<LinkEntityProviderItem> Providers) : IRequest<Result<int>>;

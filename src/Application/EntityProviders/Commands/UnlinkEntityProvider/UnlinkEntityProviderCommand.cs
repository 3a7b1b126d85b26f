using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityProviders.Commands.UnlinkEntityProvider;

/// <summary>
/// Detaches one provider from one entity; the provider itself stays.
/// </summary>
public record UnlinkEntityProviderCommand(Guid EntityId, Guid EntityProviderId) : IRequest<Result>;

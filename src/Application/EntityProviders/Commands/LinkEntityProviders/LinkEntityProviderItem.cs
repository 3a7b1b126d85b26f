/*
 * One provider to link, identified by its entity provider id.
 */
namespace MeldaLix.Application.EntityProviders.Commands.LinkEntityProviders;

public record LinkEntityProviderItem(Guid EntityProviderId);

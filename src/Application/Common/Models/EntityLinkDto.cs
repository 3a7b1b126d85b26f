namespace MeldaLix.Application.Common.Models;

/// <summary>
/// An entity linked to a provider or location, by id and legal name.
/// </summary>
public record EntityLinkDto(Guid EntityId, string LegalName);

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// The signed-in user and the organization on the user's record (null when the user has none).
/// </summary>
public record CurrentUserContextDto(Guid? UserId, Guid? OrganizationId);

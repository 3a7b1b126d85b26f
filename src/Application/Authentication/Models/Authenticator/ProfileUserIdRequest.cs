/*
 * Wraps the id of the user that a profile request concerns.
 */
namespace MeldaLix.Application.Authentication.Models.Authenticator;

public record ProfileUserIdRequest(Guid UserId);

/*
 * Exposes the caller's nullable id and a list of role names.
 */
namespace MeldaLix.Application.Common.Interfaces;

public interface IUser {
    string? Id { get; }
    List<string> Roles { get; }
}

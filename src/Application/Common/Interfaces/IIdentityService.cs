/*
 * Wraps user name lookup, role and policy checks, and user creation and deletion, all keyed by
 * string user id.
 */
namespace MeldaLix.Application.Common.Interfaces;

using Ardalis.Result;

public interface IIdentityService
{
    Task<string?> GetUserNameAsync(string userId);
    Task<bool> IsInRoleAsync(string userId, string role);
    Task<bool> AuthorizeAsync(string userId, string policyName);
    Task<(Result Result, string UserId)> CreateUserAsync(string userName, string password);
    Task<Result> DeleteUserAsync(string userId);
}

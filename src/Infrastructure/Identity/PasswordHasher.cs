/*
 * Hashes and checks passwords with ASP.NET Core Identity's PasswordHasher, passing one shared
 * placeholder object as the user.
 */
using MeldaLix.Application.Common.Interfaces;
using Microsoft.AspNetCore.Identity;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>
/// ASP.NET Core Identity's PBKDF2 password hasher.
/// </summary>
public class PasswordHasher : IPasswordHasher
{
    private readonly PasswordHasher<object> _hasher = new();
    private static readonly object NoUser = new();

    public string Hash(string password) => _hasher.HashPassword(NoUser, password);

    public bool Verify(string password, string hash)
    {
        // Empty input, or a hash that is not Base64 and throws FormatException, gives false
        // instead of an exception.
        if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(hash))
            return false;
        try
        {
            // SuccessRehashNeeded also counts as a match.
            return _hasher.VerifyHashedPassword(NoUser, hash, password) != PasswordVerificationResult.Failed;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}

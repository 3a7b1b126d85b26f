/*
 * Defines profile permission and role records, and a contract to read a user's profile and update
 * it by user id.
 */
using Ardalis.Result;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Each module gets four action flags plus a visibility level held as a plain string.
/// </summary>
public record ProfilePermissionDto(
    Guid ModuleId,
    string ModuleName,
    bool CanView,
    bool CanCreate,
    bool CanUpdate,
    bool CanDelete,
    string VisibilityLevel);

public record ProfileRoleDto(
    Guid? Id,
    string Name,
    string? Description);

public interface IProfileService {
    Task<Result<UserProfileResponse>> GetProfileAsync(Guid userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Picture URL, new password and phone are optional and default to null.
    /// </summary>
    Task<Result> UpdateProfileAsync(Guid userId, string userName, string email, string? profilePictureUrl = null, string? newPassword = null, string? phone = null, CancellationToken cancellationToken = default);
}

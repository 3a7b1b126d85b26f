using Ardalis.Result;
using MeldaLix.Application.Authentication.Queries;

namespace MeldaLix.Application.Common.Interfaces;

public interface IProfileService {
    Task<Result<UserProfileResponse>> GetProfileAsync(Guid userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Optional values may be null. newPassword is only one of several optional parameters, so pass
    /// it by name.
    /// </summary>
    Task<Result> UpdateProfileAsync(Guid userId, string userName, string email, string? profilePictureUrl = null, string? newPassword = null, string? phone = null, CancellationToken cancellationToken = default);
}

/*
 * Declares immutable result records: a user's profile with MFA status and permissions, and the
 * outcomes of bulk and ZIP-to-geography imports.
 */
using System;
using System.Collections.Generic;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// The last three parameters are optional and default to null or false when a caller omits them.
/// </summary>
public record UserProfileResponse(
    string UserId,
    string UserName,
    string Email,
    Guid? OrganizationId,
    string OrganizationName,
    ProfileRoleDto Role,
    string UserStatus,
    bool IsMfaEnabled,
    DateTime? MfaEnrolledAt,
    DateTime? LastMfaVerifiedAt,
    IReadOnlyList<ProfilePermissionDto> Permissions,
    string? ProfilePictureUrl = null,
    bool IsAdmin2FaConfigured = false,
    string? Phone = null
);

/// <summary>
/// RowsSkipped defaults to 0 when callers omit it.
/// </summary>
public record BulkImportResult(
    bool Success,
    int RowsImported,
    IReadOnlyList<string> Errors,
    int RowsSkipped = 0
);

/// <summary>
/// It has no skipped-row count, unlike BulkImportResult.
/// </summary>
public record ZipGeoMappingImportResult(
    bool Success,
    int RowsImported,
    IReadOnlyList<string> Errors
);

using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Users.Queries.GetUsers;

/// <summary>
/// One page of users. SearchField names one column to search (userName, email, roleName,
/// moduleAccess, status, createdBy); otherwise SearchFields, comma-separated, limits the columns,
/// all when empty. FilterModuleIds is a comma-separated list of module ids.
/// </summary>
public record GetUsersQuery(
    Guid? OrganizationId = null,
    UserStatus? Status = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    // Column filters
    string? FilterUserName = null,
    string? FilterEmail = null,
    string? FilterRoleName = null,
    string? FilterModuleIds = null,
    bool? FilterMfaStatus = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    int PageNumber = 1,
    int PageSize = 10
) : IRequest<PaginatedList<UserListItemDto>>;

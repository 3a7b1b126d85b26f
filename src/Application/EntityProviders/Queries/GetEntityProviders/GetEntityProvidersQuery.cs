/*
 * Declares a MediatR request for a paged list of entity providers, and the row record that comes
 * back wrapped in a PaginatedList.
 */
using System.Runtime.CompilerServices;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviders;

/// <summary>
/// One row of the result, carrying its EntityLinkDto items alongside the members it inherits from
/// AuditableListItemDto.
/// </summary>
public record EntityProviderListItemDto(
    Guid Id,
    IReadOnlyList<EntityLinkDto> Entities,
    string ProviderName,
    string Npi,
    string Ssn,
    ProviderCredential Credential,
    ProviderType ProviderType,
    Specialty? PrimarySpecialty,
    bool IsActive
) : AuditableListItemDto;

/// <summary>
/// Every parameter has a default, so callers set only what they need; PageNumber defaults to 1 and
/// PageSize to 10.
/// </summary>
public record GetEntityProvidersQuery(
    Guid? EntityId = null,
    Guid? NotLinkedToEntityId = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterProviderName = null,
    string? FilterNpi = null,
    ProviderCredential? FilterProviderType = null,
    Specialty? FilterPrimarySpecialty = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    int PageNumber = 1,
    int PageSize = 10
) : IRequest<PaginatedList<EntityProviderListItemDto>>;

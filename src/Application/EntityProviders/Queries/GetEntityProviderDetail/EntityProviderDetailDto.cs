/*
 * Shapes one entity provider for a detail view and inherits the audit fields of
 * AuditableDetailDto.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviderDetail;

/// <summary>
/// Unlike the update command, it adds ProviderType and lists linked entities as EntityLinkDto items
/// rather than bare ids.
/// </summary>
public record EntityProviderDetailDto(
    Guid Id,
    IReadOnlyList<EntityLinkDto> Entities,
    string ProviderName,
    string? Npi,
    string? Ssn,
    ProviderCredential Credential,
    ProviderType ProviderType,
    Specialty? PrimarySpecialty,
    bool IsActive) : AuditableDetailDto;

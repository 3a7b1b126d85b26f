using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Entities.Queries.GetEntityDetail;

/// <summary>
/// Detailed Data Transfer Object representing an entity for a specific entity.
/// Contains full entity information including identifiers, contact details, and status.
/// </summary>
public record EntityDetailDto(
    Guid Id,
    Guid? OrganizationId,
    string LegalName,
    string? Dba,
    string? GroupNpi,
    string? TaxId,
    EntityType Type,
    List<Specialty> Specialties,
    string? StateLicensedFacilityType,
    string? OtherTypeDescription,
    EntityStatus Status,
    string? ContactName,
    string? ContactRole,
    string? ContactEmail,
    string? ContactPhone) : AuditableDetailDto;

/*
 * Carries one facility's full record; unlike the list row, it also includes OrganizationId, and it
 * extends AuditableDetailDto instead.
 */
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Facilities.Queries.GetFacilityDetail;

public record FacilityDetailDto(
    Guid Id,
    Guid OrganizationId,
    string Name,
    string FacilityType,
    string? AddressLine1,
    string? AddressLine2,
    string? ZipCode,
    Guid EntityId,
    string EntityDisplayName,
    string? PosCode,
    bool IsActive
) : AuditableDetailDto;

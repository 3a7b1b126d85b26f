/*
 * Carries one facility's summary row, pairing its address, POS code and active flag with the
 * owning entity's id and display name.
 */
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Facilities.Queries.GetFacilities;

public record FacilityListItemDto(
    Guid Id,
    string Name,
    string FacilityType,
    string? AddressLine1,
    string? AddressLine2,
    string? ZipCode,
    Guid EntityId,
    string EntityDisplayName,
    string? PosCode,
    bool IsActive
) : AuditableListItemDto;

/*
 * Read-only result shape for CPT/HCPCS codes. It carries the same fields that the update command
 * writes, plus the Id.
 */
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodes;

public record CptHcpcsCodeDto(
    Guid Id,
    string Code,
    string ShortDescription,
    string? LongDescription,
    CptHcpcsCodeType CodeType,
    bool IsAddOn,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive);

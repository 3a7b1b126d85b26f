/*
 * Read model for NDC codes, with the same fields as the update command.
 */
using AutoMapper;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.NdcCodes.Queries.GetNdcCodes;

/// <summary>
/// Positional record, so two instances are equal when all eight values match.
/// </summary>
public record NdcCodeDto(
    Guid Id,
    string NdcCodeValue,
    string Description,
    string? PackageSize,
    string? UnitOfMeasure,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive
);

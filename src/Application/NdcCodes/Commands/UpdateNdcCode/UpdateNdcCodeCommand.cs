/*
 * MediatR request carrying the full new state of one NDC code, found by Id.
 */
using MediatR;

namespace MeldaLix.Application.NdcCodes.Commands.UpdateNdcCode;

/// <summary>
/// Nullable fields may be null, but IsActive must always be given as true or false.
/// </summary>
public record UpdateNdcCodeCommand(
    Guid Id,
    string NdcCodeValue,
    string Description,
    string? PackageSize,
    string? UnitOfMeasure,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive
) : IRequest;

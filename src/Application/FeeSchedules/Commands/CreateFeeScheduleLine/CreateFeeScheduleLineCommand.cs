/*
 * MediatR request carrying one fee schedule line's values, whose handler returns a Guid.
 */
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Commands.CreateFeeScheduleLine;

/// <summary>
/// The percentile fees default to null and may be omitted, but every other nullable field must
/// still be passed.
/// </summary>
public record CreateFeeScheduleLineCommand(
    Guid FeeScheduleId,
    string? Zip,
    string CptHcpcs,
    string? Modifier,
    decimal FeeAmount,
    decimal? Rv,
    PctcIndicator? PctcIndicator,
    decimal? Fee50th = null,
    decimal? Fee60th = null,
    decimal? Fee70th = null,
    decimal? Fee75th = null,
    decimal? Fee80th = null,
    decimal? Fee85th = null,
    decimal? Fee90th = null,
    decimal? Fee95th = null
) : IRequest<Guid>;

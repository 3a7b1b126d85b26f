using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Commands.UpdateFeeScheduleLine;

// Updates an existing fee schedule line's mutable pricing fields (FeeAmount, Rv,
// PctcIndicator, per-percentile negotiated rates). Zip/CptHcpcs/Modifier are also
// carried for update.
public record UpdateFeeScheduleLineCommand(
  System.Guid Id,
  string Zip,
  string CptHcpcs,
  string Modifier,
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
  decimal? Fee95th = null) : IRequest;

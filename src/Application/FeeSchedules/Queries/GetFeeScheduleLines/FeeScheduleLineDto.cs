/*
 * Immutable positional record for one fee schedule line, linked to its schedule by FeeScheduleId
 * and holding ZIP, CPT/HCPCS code, modifier and fee values.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLines;

/// <summary>
/// FeeAmount is required, while Rv, PctcIndicator and the eight percentile fees are nullable and
/// may be absent.
/// </summary>
public record FeeScheduleLineDto(
    Guid Id, Guid FeeScheduleId, string Zip, string CptHcpcs,
    string Modifier, decimal FeeAmount, decimal? Rv, PctcIndicator? PctcIndicator,
    decimal? Fee50th, decimal? Fee60th, decimal? Fee70th, decimal? Fee75th,
    decimal? Fee80th, decimal? Fee85th, decimal? Fee90th, decimal? Fee95th);

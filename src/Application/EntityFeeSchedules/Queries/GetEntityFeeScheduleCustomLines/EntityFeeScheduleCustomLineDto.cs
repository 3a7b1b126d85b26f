/*
 * One custom fee schedule line, keyed by Cpt and modifier, with an optional relative value and a
 * required fee.
 */
namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeScheduleCustomLines;

public record EntityFeeScheduleCustomLineDto(
    string Cpt,
    string Modifier,
    decimal? RelativeValue,
    decimal Fee);

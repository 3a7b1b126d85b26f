/*
 * Records carry a parse outcome: success, row count, errors, and lines pairing codes with fees.
 */
namespace MeldaLix.Application.Common.Interfaces;

public record CustomFeeScheduleParseResult(
    bool Success,
    int RowCount,
    IReadOnlyList<CustomFeeScheduleParsedLine> Lines,
    IReadOnlyList<string> Errors);

public record CustomFeeScheduleParsedLine(
    string Cpt,
    string? Modifier,
    decimal? RelativeValue,
    decimal Fee);

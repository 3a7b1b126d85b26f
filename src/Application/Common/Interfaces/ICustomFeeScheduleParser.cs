namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Contract for reading custom fee schedule spreadsheets and supplying a blank template.
/// </summary>
public interface ICustomFeeScheduleParser {
    /// <summary>Parses an Excel stream.</summary>
    Task<CustomFeeScheduleParseResult> ParseAsync(Stream fileStream, CancellationToken cancellationToken = default);

    /// <summary>Returns a blank template workbook.</summary>
    Task<CustomFeeScheduleTemplateResponse> GetTemplateAsync(CancellationToken cancellationToken = default);
}

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLinesTemplate;

/// <summary>
/// A workbook to download: its bytes, the file name to save it under and its content type.
/// </summary>
public record FeeScheduleTemplateResponse(byte[] Content, string FileName, string ContentType);

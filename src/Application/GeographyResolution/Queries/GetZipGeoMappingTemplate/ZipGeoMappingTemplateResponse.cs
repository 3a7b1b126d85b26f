namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingTemplate;

/// <summary>
/// A workbook to download: its bytes, the file name to save it under and its content type.
/// </summary>
public record ZipGeoMappingTemplateResponse(byte[] Content, string FileName, string ContentType);

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// A session file ready to be sent or stored: its bytes, the name to give it and its media type.
/// </summary>
public record ArAnalysisFileResponse(Stream Content, string FileName, string ContentType);

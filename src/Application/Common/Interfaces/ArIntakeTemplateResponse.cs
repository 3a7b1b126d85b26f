/*
 * Intake template file as bytes, with its file name and content type.
 */
namespace MeldaLix.Application.Common.Interfaces;

public record ArIntakeTemplateResponse(byte[] Content, string FileName, string ContentType);

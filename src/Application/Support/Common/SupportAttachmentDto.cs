/*
 * Holds one attachment's file name, MIME type and content, all as strings.
 */
namespace MeldaLix.Application.Support.Common;

public record SupportAttachmentDto(
    string FileName,
    string MimeType,
    string ContentBase64);

/*
 * Defines result records for file operations: uploads report key, URI, size and content type,
 * while other operations report only success and a message.
 */
namespace MeldaLix.Application.Common.Interfaces;

public record FileUploadResult(
    bool Success,
    string? Key = null,
    string? Uri = null,
    long Size = 0,
    string? ContentType = null,
    string? Message = null);

public record FileOperationResult(bool Success, string? Message = null);

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Storage is addressed by key. The key from an upload is what GetUrlAsync, DeleteAsync and
/// OpenReadAsync expect.
/// </summary>
public interface IFileStorageService {
    /// <summary>
    /// Uploads a file to storage.
    /// </summary>
    Task<FileUploadResult> UploadAsync(
        Stream content,
        string fileName,
        string contentType,
        string? folder = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// expiry is optional; a null expiry leaves the link lifetime to the implementation.
    /// </summary>
    Task<string> GetUrlAsync(string key, TimeSpan? expiry = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a result object for the delete rather than throwing.
    /// </summary>
    Task<FileOperationResult> DeleteAsync(string key, CancellationToken cancellationToken = default);
    /// <summary>Opens a stream to read the file content by storage key.</summary>
    Task<Stream> OpenReadAsync(string key, CancellationToken cancellationToken = default);
}

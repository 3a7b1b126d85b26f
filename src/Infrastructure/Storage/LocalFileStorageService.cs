using MeldaLix.Application.Common.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace MeldaLix.Infrastructure.Storage;

/// <summary>
/// Files on local disk under Storage:RootPath (relative to the program's content root); a key is
/// the file's path below that root. Links are file URIs.
/// </summary>
public class LocalFileStorageService : IFileStorageService
{
    private readonly string _root;

    public LocalFileStorageService(IConfiguration configuration, IHostEnvironment environment)
    {
        _root = Path.GetFullPath(Path.Combine(environment.ContentRootPath, configuration["Storage:RootPath"] ?? "storage"));
    }

    public async Task<FileUploadResult> UploadAsync(
        Stream content,
        string fileName,
        string contentType,
        string? folder = null,
        CancellationToken cancellationToken = default)
    {
        var name = $"{Guid.NewGuid():N}_{Path.GetFileName(fileName)}";
        var key = string.IsNullOrWhiteSpace(folder) ? name : $"{folder.Trim('/')}/{name}";
        var path = PathOf(key);
        if (path == null)
            return new FileUploadResult(false, Message: "Invalid folder.");

        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await using (var file = File.Create(path))
        {
            await content.CopyToAsync(file, cancellationToken);
        }

        return new FileUploadResult(true, key, new Uri(path).AbsoluteUri, new FileInfo(path).Length, contentType);
    }

    public Task<string> GetUrlAsync(string key, TimeSpan? expiry = null, CancellationToken cancellationToken = default)
    {
        var path = PathOf(key) ?? throw new ArgumentException("Invalid storage key.", nameof(key));
        return Task.FromResult(new Uri(path).AbsoluteUri);
    }

    public Task<FileOperationResult> DeleteAsync(string key, CancellationToken cancellationToken = default)
    {
        var path = PathOf(key);
        if (path == null || !File.Exists(path))
            return Task.FromResult(new FileOperationResult(false, "File not found."));

        File.Delete(path);
        return Task.FromResult(new FileOperationResult(true));
    }

    /// <summary>Returns null (despite the signature) when no file has the key, as every caller checks.</summary>
    public Task<Stream> OpenReadAsync(string key, CancellationToken cancellationToken = default)
    {
        var path = PathOf(key);
        if (path == null || !File.Exists(path))
            return Task.FromResult<Stream>(null!);

        return Task.FromResult<Stream>(File.OpenRead(path));
    }

    /// <summary>The full path of a key, or null when the key points outside the root.</summary>
    private string? PathOf(string key)
    {
        var path = Path.GetFullPath(Path.Combine(_root, key));
        return path.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? path : null;
    }
}

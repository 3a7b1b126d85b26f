using MeldaLix.Application.Common.Interfaces;
using Microsoft.Extensions.Options;

namespace MeldaLix.Infrastructure.Files;

/// <summary>
/// Files on local disk below Storage:RootPath. The key is the file's path below the root, folder
/// and file name joined with '/'; uploading the same name to the same folder replaces the file.
/// </summary>
public class LocalFileStorageService : IFileStorageService
{
    private readonly string _root;

    public LocalFileStorageService(IOptions<StorageSettings> settings)
    {
        _root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, settings.Value.RootPath));
    }

    public async Task<FileUploadResult> UploadAsync(Stream content, string fileName, string contentType, string? folder = null, CancellationToken cancellationToken = default)
    {
        var name = Path.GetFileName(fileName);
        if (string.IsNullOrWhiteSpace(name))
            return new FileUploadResult(false, Message: "A file name is required.");

        var key = string.IsNullOrWhiteSpace(folder) ? name : $"{folder.Trim('/')}/{name}";
        var path = PathOf(key);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await using (var file = File.Create(path))
        {
            await content.CopyToAsync(file, cancellationToken);
        }

        return new FileUploadResult(true, key, new Uri(path).AbsoluteUri, new FileInfo(path).Length, contentType);
    }

    public Task<string> GetUrlAsync(string key, TimeSpan? expiry = null, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(new Uri(PathOf(key)).AbsoluteUri);
    }

    public Task<FileOperationResult> DeleteAsync(string key, CancellationToken cancellationToken = default)
    {
        var path = PathOf(key);
        if (!File.Exists(path))
            return Task.FromResult(new FileOperationResult(false, "File not found."));

        File.Delete(path);
        return Task.FromResult(new FileOperationResult(true));
    }

    /// <summary>Returns null (despite the signature) when no file has the key.</summary>
    public Task<Stream> OpenReadAsync(string key, CancellationToken cancellationToken = default)
    {
        var path = PathOf(key);
        Stream? stream = File.Exists(path) ? File.OpenRead(path) : null;
        return Task.FromResult(stream!);
    }

    private string PathOf(string key) => Path.Combine(_root, key);
}

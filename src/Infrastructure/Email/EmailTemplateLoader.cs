using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Infrastructure.Email;

/// <summary>
/// Reads EmailTemplates/{folder}/{name}.html under the program's base directory; a missing
/// template reads as empty.
/// </summary>
public class EmailTemplateLoader : IEmailTemplateLoader
{
    public async Task<string> LoadAsync(string templateFolder, string templateName, CancellationToken cancellationToken = default)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "EmailTemplates", templateFolder, templateName + ".html");
        return File.Exists(path) ? await File.ReadAllTextAsync(path, cancellationToken) : string.Empty;
    }
}

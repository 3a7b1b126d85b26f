namespace MeldaLix.Application.Common.Interfaces;

public interface IEmailTemplateLoader {
    /// <summary>
    /// Loads an email template by folder and name.
    /// </summary>
    Task<string> LoadAsync(string templateFolder, string templateName, CancellationToken cancellationToken = default);
}

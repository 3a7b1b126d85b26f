namespace MeldaLix.Infrastructure.Files;

/// <summary>
/// The "Storage" section. A relative RootPath is taken below the program's base directory.
/// </summary>
public class StorageSettings
{
    public const string SectionName = "Storage";

    public string RootPath { get; set; } = "storage";
}

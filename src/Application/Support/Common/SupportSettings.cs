namespace MeldaLix.Application.Support.Common;

/// <summary>
/// The "SupportSettings" section: where support and feature requests are mailed.
/// </summary>
public class SupportSettings
{
    public const string SectionName = "SupportSettings";

    public string? RecipientEmail { get; set; }
}

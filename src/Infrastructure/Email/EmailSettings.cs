namespace MeldaLix.Infrastructure.Email;

/// <summary>
/// The "EmailSettings" section. With PickupDirectory set, mail is written there as .eml files
/// instead of being sent through the SMTP server.
/// </summary>
public class EmailSettings
{
    public const string SectionName = "EmailSettings";

    public string Host { get; set; } = string.Empty;
    public int Port { get; set; } = 25;
    public bool EnableSsl { get; set; }
    public string? UserName { get; set; }
    public string? Password { get; set; }
    public string FromAddress { get; set; } = string.Empty;
    public string? FromName { get; set; }
    public string? PickupDirectory { get; set; }
}

namespace MeldaLix.Infrastructure.Email;

/// <summary>
/// The "ClientApp" section: where the pages that e-mailed links open live.
/// </summary>
public class ClientAppSettings
{
    public const string SectionName = "ClientApp";

    public string BaseUrl { get; set; } = string.Empty;
    public int InviteTokenValidityHours { get; set; }

    public string Link(string page, string token) => $"{BaseUrl.TrimEnd('/')}/{page}?token={Uri.EscapeDataString(token)}";
}

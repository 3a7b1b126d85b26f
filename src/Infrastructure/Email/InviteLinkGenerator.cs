/*
 * Builds links to the client app's set-password page with the token escaped into the query, and
 * exposes the configured invite validity in hours, both from ClientAppSettings.
 */
using MeldaLix.Application.Common.Interfaces;
using Microsoft.Extensions.Options;

namespace MeldaLix.Infrastructure.Email;

public class InviteLinkGenerator : IInviteLinkGenerator
{
    private readonly ClientAppSettings _settings;

    public InviteLinkGenerator(IOptions<ClientAppSettings> settings)
    {
        _settings = settings.Value;
    }

    public int TokenValidityHours => _settings.InviteTokenValidityHours;

    public string GetSetPasswordLink(string token) => _settings.Link("set-password", token);
}

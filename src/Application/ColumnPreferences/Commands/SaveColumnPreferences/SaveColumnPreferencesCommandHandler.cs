/*
 * Saves the signed-in user's column layout for one table, keeping one stored row per user and
 * trimmed table key. Columns are sorted by their requested Order, keys are trimmed, and positions
 * are renumbered from zero before the list is stored as web-style JSON. The same normalized list
 * is returned, so the caller sees exactly what was persisted.
 */
using MeldaLix.Application.ColumnPreferences.Models;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace MeldaLix.Application.ColumnPreferences.Commands.SaveColumnPreferences;

public class SaveColumnPreferencesCommandHandler
    : IRequestHandler<SaveColumnPreferencesCommand, ColumnPreferencesResponse>
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IApplicationDbContext _context;
    private readonly ICurrentUserContextService _currentUser;

    public SaveColumnPreferencesCommandHandler(
        IApplicationDbContext context,
        ICurrentUserContextService currentUser)
    {
        _context = context;
        _currentUser = currentUser;
    }

    public async Task<ColumnPreferencesResponse> Handle(
        SaveColumnPreferencesCommand request,
        CancellationToken cancellationToken)
    {
        // A missing user is an error here, whereas the query handler simply returns null.
        var user = await _currentUser.GetCurrentUserAsync(cancellationToken)
                   ?? throw new UnauthorizedAccessException("User not authenticated.");

        var tableKey = request.TableKey.Trim();

        // Example: requested orders 5, 2, 9 are stored as positions 1, 0, 2, because sorting gives
        // 2, 5, 9 and the index then replaces each order. OrderBy is stable, so columns with equal
        // Order keep their request order.
        var normalized = request.Columns
            .OrderBy(c => c.Order)
            .Select((c, i) => new ColumnPreferenceDto(c.Key.Trim(), c.Visible, i))
            .ToList();

        var json = JsonSerializer.Serialize(normalized, JsonOptions);

        // This query is tracked, so changing PreferencesJson on a found row is enough for
        // SaveChangesAsync to write the update.
        var existing = await _context.UserColumnPreferences
            .FirstOrDefaultAsync(p => p.UserId == user.UserId && p.TableKey == tableKey, cancellationToken);

        if (existing is null)
        {
            existing = new UserColumnPreference
            {
                Id = Guid.NewGuid(),
                UserId = user.UserId,
                TableKey = tableKey,
                PreferencesJson = json
            };
            await _context.UserColumnPreferences.AddAsync(existing, cancellationToken);
        }
        else
        {
            existing.PreferencesJson = json;
        }

        // A single save covers both paths: the insert queued by AddAsync, or the tracked change to
        // an existing row.
        await _context.SaveChangesAsync(cancellationToken);

        return new ColumnPreferencesResponse(tableKey, normalized);
    }
}

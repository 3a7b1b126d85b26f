/*
 * Reads the signed-in user's saved column layout for one table. It returns null when there is no
 * user or no row for the trimmed table key. Stored JSON is read with the same web defaults the
 * save handler writes with, which use camelCase names and case-insensitive matching.
 */
using MeldaLix.Application.ColumnPreferences.Models;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace MeldaLix.Application.ColumnPreferences.Queries.GetColumnPreferences;

public class GetColumnPreferencesQueryHandler
    : IRequestHandler<GetColumnPreferencesQuery, ColumnPreferencesResponse?>
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IApplicationDbContext _context;
    private readonly ICurrentUserContextService _currentUser;

    public GetColumnPreferencesQueryHandler(
        IApplicationDbContext context,
        ICurrentUserContextService currentUser)
    {
        _context = context;
        _currentUser = currentUser;
    }

    public async Task<ColumnPreferencesResponse?> Handle(
        GetColumnPreferencesQuery request,
        CancellationToken cancellationToken)
    {
        var user = await _currentUser.GetCurrentUserAsync(cancellationToken);
        if (user is null)
            return null;

        var tableKey = request.TableKey.Trim();

        // AsNoTracking is used because the row is only read and never saved back.
        var row = await _context.UserColumnPreferences
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.UserId == user.UserId && p.TableKey == tableKey, cancellationToken);

        if (row is null)
            return null;

        // Stored JSON that is the literal null deserializes to null, so an empty list is returned
        // instead.
        var columns = JsonSerializer.Deserialize<List<ColumnPreferenceDto>>(row.PreferencesJson, JsonOptions)
                      ?? [];

        return new ColumnPreferencesResponse(row.TableKey, columns);
    }
}

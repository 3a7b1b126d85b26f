using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Helpers;

public static class CreatedByNameResolver
{
    /// <summary>
    /// Loads the named creators in one query and returns a lookup from a CreatedBy value to the
    /// user's name (e-mail when it has none); unknown or null ids give null.
    /// </summary>
    public static async Task<Func<string?, string?>> BuildAsync(
        IApplicationDbContext context, IEnumerable<string?> createdBy, CancellationToken cancellationToken)
    {
        var ids = createdBy
            .Select(c => Guid.TryParse(c, out var id) ? id : (Guid?)null)
            .Where(id => id.HasValue)
            .Select(id => id!.Value)
            .Distinct()
            .ToList();

        var names = ids.Count == 0
            ? new Dictionary<string, string>()
            : await context.Users
                .Where(u => ids.Contains(u.Id))
                .ToDictionaryAsync(u => u.Id.ToString(), u => u.UserName ?? u.Email, cancellationToken);

        return id => id != null && names.TryGetValue(id, out var name) ? name : null;
    }
}

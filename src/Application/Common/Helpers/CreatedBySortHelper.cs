using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Common;

namespace MeldaLix.Application.Common.Helpers;

public static class CreatedBySortHelper
{
    /// <summary>
    /// Sorts by the creator's user name (e-mail when it has none); rows without a known creator
    /// sort as null.
    /// </summary>
    public static IOrderedQueryable<T> OrderByCreatedByName<T>(this IQueryable<T> query, IApplicationDbContext context, bool descending)
        where T : BaseAuditableEntity
    {
        var users = context.Users;
        return descending
            ? query.OrderByDescending(e => users.Where(u => u.Id.ToString() == e.CreatedBy).Select(u => u.UserName ?? u.Email).FirstOrDefault())
            : query.OrderBy(e => users.Where(u => u.Id.ToString() == e.CreatedBy).Select(u => u.UserName ?? u.Email).FirstOrDefault());
    }
}

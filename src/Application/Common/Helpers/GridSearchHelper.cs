using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.Common.Helpers;

/// <summary>
/// Pieces shared by the grid list queries' free-text search.
/// </summary>
public static class GridSearchHelper
{
    /// <summary>
    /// Members of the enum whose name contains the text, ignoring letter case.
    /// </summary>
    public static List<TEnum> MatchEnum<TEnum>(string text) where TEnum : struct, Enum
    {
        var value = text.Trim();
        return Enum.GetValues<TEnum>()
            .Where(e => e.ToString().Contains(value, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// Splits a comma-separated list of field names; null or blank gives an empty set.
    /// </summary>
    public static HashSet<string> ParseSearchFields(string? searchFields)
    {
        if (string.IsNullOrWhiteSpace(searchFields))
            return new HashSet<string>();

        return searchFields
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToHashSet();
    }

    /// <summary>
    /// Ids, in text form as CreatedBy stores them, of the users whose user name or e-mail contains
    /// the text. Left as a query so callers can compose it into their own.
    /// </summary>
    public static IQueryable<string> CreatedByUserIds(IApplicationDbContext context, string text)
    {
        return context.Users
            .Where(u => (u.UserName != null && u.UserName.Contains(text)) || u.Email.Contains(text))
            .Select(u => u.Id.ToString());
    }
}

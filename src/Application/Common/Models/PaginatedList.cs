/*
 * Builds one page of results from a query and derives the paging flags from the total count.
 * CreateAsync counts the whole query and then fetches only the page; the constructor works out
 * TotalPages.
 */
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Models;

/// <summary>
/// One page of a list with the total count of rows that matched before paging.
/// </summary>
public class PaginatedList<T>
{
    public IReadOnlyCollection<T> Items { get; }
    public int PageNumber { get; }
    public int PageSize { get; }
    public int TotalPages { get; }
    public int TotalCount { get; }

    public PaginatedList(IReadOnlyCollection<T> items, int count, int pageNumber, int pageSize)
    {
        Items = items;
        TotalCount = count;
        PageNumber = pageNumber;
        PageSize = pageSize;
        // This is ceiling division: 25 rows at size 10 give 3 pages. A size of 0 gives 0 pages
        // instead of dividing by zero.
        TotalPages = pageSize > 0 ? (int)Math.Ceiling(count / (double)pageSize) : 0;
    }

    public bool HasPreviousPage => PageNumber > 1;

    /// <summary>
    /// False on the last page, and whenever the page number lies past the end.
    /// </summary>
    public bool HasNextPage => PageNumber < TotalPages;

    public static async Task<PaginatedList<T>> CreateAsync(
        IQueryable<T> source, int pageNumber, int pageSize, CancellationToken cancellationToken = default)
    {
        var count = await source.CountAsync(cancellationToken);
        // Expects a page number of at least 1; page 3 at size 10 skips 20 rows and takes 10.
        var items = await source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken);

        return new PaginatedList<T>(items, count, pageNumber, pageSize);
    }
}

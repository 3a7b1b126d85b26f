namespace MeldaLix.Application.Common.Constants;

public static class PaginationDefaults
{
    public const int PageNumber = 1;
    public const int PageSize = 10;
    public const int MaxPageSize = 100;

    /// <summary>
    /// A page number below 1 becomes 1; a page size below 1 becomes the default and one above the
    /// maximum becomes the maximum.
    /// </summary>
    public static (int PageNumber, int PageSize) Normalize(int pageNumber, int pageSize)
    {
        var number = pageNumber < 1 ? PageNumber : pageNumber;
        var size = pageSize < 1 ? PageSize : Math.Min(pageSize, MaxPageSize);
        return (number, size);
    }
}

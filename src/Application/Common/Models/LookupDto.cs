namespace MeldaLix.Application.Common.Models;

/// <summary>
/// One option of a drop-down of rows: the row's id and its name.
/// </summary>
public record LookupDto(Guid Id, string Name);

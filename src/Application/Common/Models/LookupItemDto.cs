namespace MeldaLix.Application.Common.Models;

/// <summary>
/// Represents a lookup item.
/// </summary>
/// <param name="Value">The lookup value.</param>
/// <param name="Name">The lookup display name.</param>
public record LookupItemDto(
    int Value,
    string Name);

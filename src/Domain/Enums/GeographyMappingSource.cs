namespace MeldaLix.Domain.Enums;

/// <summary>
/// Where a ZIP to geography mapping comes from.
/// </summary>
public enum GeographyMappingSource
{
    Cms = 1,
    State = 2,
    Manual = 3
}

namespace MeldaLix.Domain.Enums;

/// <summary>
/// What a ZIP code is mapped to.
/// </summary>
public enum GeographyMappingType
{
    Locality = 1,
    Region = 2
}

namespace MeldaLix.Domain.Enums;

/// <summary>
/// The kind of fee schedule a ZIP to geography mapping serves.
/// </summary>
public enum ZipGeoFsCategory
{
    Medicare = 1,
    Mva = 2,
    Wc = 3
}

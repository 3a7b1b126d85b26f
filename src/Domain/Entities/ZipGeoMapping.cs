using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// The geography (locality or region) a ZIP code falls in for one kind of fee schedule and year.
/// </summary>
public class ZipGeoMapping : BaseAuditableEntity
{
    public string MappingName { get; set; } = string.Empty;
    public ZipGeoFsCategory FsCategory { get; set; }
    public string State { get; set; } = string.Empty;
    public string Zip { get; set; } = string.Empty;
    public GeographyMappingType MappingType { get; set; }
    public GeographyMappingSource Source { get; set; }
    public string? GeoCode { get; set; }
    public string? GeoName { get; set; }
    public int Year { get; set; }
    public int? Quarter { get; set; }
    public bool Active { get; set; }
}

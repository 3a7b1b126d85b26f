/*
 * Builds the option lists for the zip geography mapping screens. Two untracked queries read the
 * distinct State values and the distinct Year values of the stored mappings, each sorted
 * ascending. Three enums are turned into value and name pairs. The two lists are read separately,
 * so a year appears once however many states use it.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingLookups;

/// <summary>
/// The states and years the stored mappings use, with the enum options of the mapping screens.
/// </summary>
public class GetZipGeoMappingLookupsQueryHandler : IRequestHandler<GetZipGeoMappingLookupsQuery, ZipGeoMappingLookupsDto>
{
    private readonly IApplicationDbContext _context;

    public GetZipGeoMappingLookupsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<ZipGeoMappingLookupsDto> Handle(GetZipGeoMappingLookupsQuery request, CancellationToken cancellationToken)
    {
        var states = await _context.ZipGeoMappings
            .AsNoTracking()
            .Select(z => z.State)
            .Distinct()
            .OrderBy(s => s)
            .ToListAsync(cancellationToken);

        var years = await _context.ZipGeoMappings
            .AsNoTracking()
            .Select(z => z.Year)
            .Distinct()
            .OrderBy(y => y)
            .ToListAsync(cancellationToken);

        return new ZipGeoMappingLookupsDto(
            states,
            years,
            Items<GeographyMappingType>(),
            Items<GeographyMappingSource>(),
            Items<ZipGeoFsCategory>());
    }

    /// <summary>
    /// Each enum member becomes its integer value paired with its name, in the order Enum.GetValues
    /// returns, which sorts by underlying value; for example, a member with value 3 yields (3, its
    /// name).
    /// </summary>
    private static List<LookupItemDto> Items<TEnum>() where TEnum : struct, Enum =>
        Enum.GetValues<TEnum>().Select(e => new LookupItemDto(Convert.ToInt32(e), e.ToString())).ToList();
}

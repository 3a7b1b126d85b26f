/*
 * The read model returned for one location's detail, with audit members inherited from
 * AuditableDetailDto.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocationDetail
{
    /// <summary>
    /// The positional order puts PhysicalAddress before PosCode, which is the reverse of the update
    /// command's order.
    /// </summary>
    public record EntityLocationDetailDto(Guid Id, IReadOnlyList<EntityLinkDto> Entities, string LocationName, LocationType LocationType, string PhysicalAddress,string PosCode, bool IsActive) : AuditableDetailDto
    {
    }


}

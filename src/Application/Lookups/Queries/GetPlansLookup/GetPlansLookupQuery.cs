using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Lookups.Queries.GetPlansLookup;

/// <summary>
/// One row in the plans lookup, with its <see cref="PlanCategory"/>.
/// </summary>
public record PlanLookupDto(
    Guid          Id,
    string        DisplayName,
    Guid?         PayerId,
    PlanCategory  PlanCategory);

/// <summary>
/// Plans lookup, optionally scoped by PayerId and OrganizationId.
/// </summary>
public record GetPlansLookupQuery(
    Guid? PayerId         = null,
    Guid? OrganizationId  = null)
    : IRequest<List<PlanLookupDto>>;

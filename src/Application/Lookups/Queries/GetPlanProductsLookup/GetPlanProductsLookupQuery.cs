using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPlanProductsLookup;

/// <summary>
/// Query to get plan products lookup
/// </summary>
public record GetPlanProductsLookupQuery : IRequest<List<ValueLabelDto>>;

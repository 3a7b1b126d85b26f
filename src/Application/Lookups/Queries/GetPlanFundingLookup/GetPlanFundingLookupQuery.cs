using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPlanFundingLookup;

/// <summary>
/// Query to get plan funding lookup
/// </summary>
public record GetPlanFundingLookupQuery : IRequest<List<ValueLabelDto>>;

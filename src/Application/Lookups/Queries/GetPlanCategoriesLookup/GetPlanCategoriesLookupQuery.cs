using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPlanCategoriesLookup;

/// <summary>
/// Query to get plan categories lookup
/// </summary>
public record GetPlanCategoriesLookupQuery : IRequest<List<ValueLabelDto>>;

using MediatR;
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Lookups.Queries.GetPlanTypesLookup;

/// <summary>
/// Plan types lookup. Value field is a string for the existing UI consumer.
/// </summary>
public record GetPlanTypesLookupQuery()
    : IRequest<List<ValueLabelDto>>;

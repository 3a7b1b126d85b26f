using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetVisibilityLevelsLookup;

/// <summary>
/// Lookup: question visibility levels.
/// </summary>
public record GetVisibilityLevelsLookupQuery : IRequest<List<ValueLabelDto>>;

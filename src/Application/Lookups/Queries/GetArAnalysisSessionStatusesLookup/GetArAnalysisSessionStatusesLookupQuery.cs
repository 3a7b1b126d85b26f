using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetArAnalysisSessionStatusesLookup;

/// <summary>
/// Lookup: AR analysis session statuses.
/// </summary>
public record GetArAnalysisSessionStatusesLookupQuery : IRequest<List<ValueLabelDto>>;

using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetUserStatusesLookup;

/// <summary>
/// Lookup: user account statuses.
/// </summary>
public record GetUserStatusesLookupQuery : IRequest<List<ValueLabelDto>>;

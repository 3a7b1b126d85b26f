/*
 * Serves a fixed list of NSA category options, each pairing the enum's integer value, written as a
 * string, with a display label; no data store is read.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetNsaCategoriesLookup;

public class GetNsaCategoriesLookupQueryHandler : IRequestHandler<GetNsaCategoriesLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// Built once per process, so every call returns this same list instance; NotApplicable is
    /// shown as "No".
    /// </summary>
    private static readonly List<ValueLabelDto> Categories = new()
    {
        new(((int)NsaCategory.NotApplicable).ToString(), "No"),
        new(((int)NsaCategory.State).ToString(), "State"),
        new(((int)NsaCategory.Federal).ToString(), "Federal"),
    };

    public Task<List<ValueLabelDto>> Handle(GetNsaCategoriesLookupQuery request, CancellationToken cancellationToken)
        => Task.FromResult(Categories);
}

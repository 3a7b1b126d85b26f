/*
 * Serves a fixed list of user statuses whose values are the UserStatus integers as text and whose
 * labels and order are set here.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetUserStatusesLookup;

public class GetUserStatusesLookupQueryHandler : IRequestHandler<GetUserStatusesLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// Each value is the UserStatus integer as text.
    /// </summary>
    private static readonly List<ValueLabelDto> Statuses =
    [
        new(((int)UserStatus.Pending).ToString(), "Pending"),
        new(((int)UserStatus.Active).ToString(), "Active"),
        new(((int)UserStatus.Inactive).ToString(), "Inactive")
    ];

    public Task<List<ValueLabelDto>> Handle(GetUserStatusesLookupQuery request, CancellationToken cancellationToken)
    {
        // Every caller gets the same list instance, so callers must treat it as read-only.
        return Task.FromResult(Statuses);
    }
}

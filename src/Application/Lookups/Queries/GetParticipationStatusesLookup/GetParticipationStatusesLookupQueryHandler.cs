/*
 * Serves the three participation status options, mapping each enum integer, as a string, to its
 * display label; the list is static, so every request gets the same instance and no query runs.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetParticipationStatusesLookup;

public class GetParticipationStatusesLookupQueryHandler : IRequestHandler<GetParticipationStatusesLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// The order of entries here is the order the options are returned in.
    /// </summary>
    private static readonly List<ValueLabelDto> Statuses = new()
    {
        new(((int)ParticipationStatus.InNetwork).ToString(), "In Network"),
        new(((int)ParticipationStatus.OutOfNetwork).ToString(), "Out-of-Network"),
        new(((int)ParticipationStatus.UnknownOrNotVerified).ToString(), "Unknown / Not Verified"),
    };

    public Task<List<ValueLabelDto>> Handle(GetParticipationStatusesLookupQuery request, CancellationToken cancellationToken)
        => Task.FromResult(Statuses);
}

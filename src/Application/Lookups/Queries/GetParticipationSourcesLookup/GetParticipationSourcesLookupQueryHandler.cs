/*
 * Serves the fixed participation source options for a lookup, each value being the enum member's
 * integer written as a string and each label the text shown for it, without touching the database.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetParticipationSourcesLookup;

public class GetParticipationSourcesLookupQueryHandler : IRequestHandler<GetParticipationSourcesLookupQuery, List<ValueLabelDto>>
{
    private static readonly List<ValueLabelDto> Sources = new()
    {
        new(((int)ParticipationSource.Credentialing).ToString(), "Credentialing"),
        new(((int)ParticipationSource.EntityProvided).ToString(), "Entity Provided"),
        new(((int)ParticipationSource.InferredOrAssumed).ToString(), "Inferred / Assumed"),
    };

    /// <summary>
    /// Returns the same shared list on every call as an already completed task.
    /// </summary>
    public Task<List<ValueLabelDto>> Handle(GetParticipationSourcesLookupQuery request, CancellationToken cancellationToken)
        => Task.FromResult(Sources);
}

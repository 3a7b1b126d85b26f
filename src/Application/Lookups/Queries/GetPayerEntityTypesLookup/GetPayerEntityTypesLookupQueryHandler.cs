/*
 * Serves the four payer entity type options as value and label pairs, where the value is the
 * enum's integer as a string; the list is built once and returned as a completed task.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPayerEntityTypesLookup;

public class GetPayerEntityTypesLookupQueryHandler : IRequestHandler<GetPayerEntityTypesLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// A new enum member appears in this lookup only if a matching entry is added here.
    /// </summary>
    private static readonly List<ValueLabelDto> Types = new()
    {
        new(((int)PayerEntityType.Insurance).ToString(), "Insurance"),
        new(((int)PayerEntityType.Attorney).ToString(), "Attorney"),
        new(((int)PayerEntityType.Employer).ToString(), "Employer"),
        new(((int)PayerEntityType.Other).ToString(), "Other"),
    };

    public Task<List<ValueLabelDto>> Handle(GetPayerEntityTypesLookupQuery request, CancellationToken cancellationToken)
        => Task.FromResult(Types);
}

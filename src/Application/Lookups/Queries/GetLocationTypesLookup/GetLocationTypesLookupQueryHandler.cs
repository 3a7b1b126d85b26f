/*
 * Returns a two-item fixed list of location-type value/label pairs. Each value is an enum member's
 * integer as a string, and the one list is shared across all requests.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetLocationTypesLookup;

public class GetLocationTypesLookupQueryHandler : IRequestHandler<GetLocationTypesLookupQuery, List<ValueLabelDto>>
{
    private static readonly List<ValueLabelDto> Types =
    [
        new(((int)LocationType.MedicalOffice).ToString(), "Medical Office"),
        new(((int)LocationType.PayToAddress).ToString(), "Pay-To Address")
    ];

    public Task<List<ValueLabelDto>> Handle(GetLocationTypesLookupQuery request, CancellationToken cancellationToken)
    {
        return Task.FromResult(Types);
    }
}

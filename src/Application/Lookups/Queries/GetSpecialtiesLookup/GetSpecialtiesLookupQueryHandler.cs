using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetSpecialtiesLookup;

public class GetSpecialtiesLookupQueryHandler : IRequestHandler<GetSpecialtiesLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// Each value is the enum's integer as text, in the enum's order.
    /// </summary>
    private static readonly List<ValueLabelDto> Specialties = Enum.GetValues<Specialty>()
        .Select(s => new ValueLabelDto(((int)s).ToString(), LookupLabels.Specialties[s]))
        .ToList();

    public Task<List<ValueLabelDto>> Handle(GetSpecialtiesLookupQuery request, CancellationToken cancellationToken)
        => Task.FromResult(Specialties);
}

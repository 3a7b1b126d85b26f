using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetVisibilityLevelsLookup;

public class GetVisibilityLevelsLookupQueryHandler : IRequestHandler<GetVisibilityLevelsLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// The levels a role permission accepts (UpdateRolePermissionsCommand); the value is what is
    /// stored.
    /// </summary>
    private static readonly List<ValueLabelDto> Levels =
    [
        new("Team", "Team"),
        new("Individual", "Individual"),
        new("Organization", "Organization")
    ];

    public Task<List<ValueLabelDto>> Handle(GetVisibilityLevelsLookupQuery request, CancellationToken cancellationToken)
    {
        return Task.FromResult(Levels);
    }
}

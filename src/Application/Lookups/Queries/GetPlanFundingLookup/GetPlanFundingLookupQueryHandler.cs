/*
 * Serves the plan funding lookup as a fixed list of value/label pairs, built once from PlanFunding
 * enum codes and returned by the handler without database access.
 */
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Lookups.Queries.GetPlanFundingLookup;

public class GetPlanFundingLookupQueryHandler : IRequestHandler<GetPlanFundingLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// Values are PlanFunding integer codes as strings; the labels are display text only.
    /// </summary>
    private static readonly List<ValueLabelDto> Fundings =
    [
        new(((int)Domain.Enums.PlanFunding.FullyInsured).ToString(), "Fully Insured"),
        new(((int)Domain.Enums.PlanFunding.SelfFunded).ToString(), "Self Funded"),
        new(((int)Domain.Enums.PlanFunding.NotApplicable).ToString(), "N/A")
    ];

    public Task<List<ValueLabelDto>> Handle(GetPlanFundingLookupQuery request, CancellationToken cancellationToken)
    {
        // Every call returns the same static list instance, so changes made by a caller appear in
        // later results.
        return Task.FromResult(Fundings);
    }
}

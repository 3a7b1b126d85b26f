/*
 * Answers the plan-category lookup from a fixed in-memory list of value/label pairs, with no
 * database access; each value is the enum member's integer as a string.
 */
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Lookups.Queries.GetPlanCategoriesLookup;

public class GetPlanCategoriesLookupQueryHandler : IRequestHandler<GetPlanCategoriesLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// Built once per process and shared by every call; entries come back in the order written
    /// here, with labels spelled out for display (for example "Workers' Compensation").
    /// </summary>
    private static readonly List<ValueLabelDto> Categories =
    [
        new(((int)Domain.Enums.PlanCategory.Commercial).ToString(), "Commercial"),
        new(((int)Domain.Enums.PlanCategory.Medicaid).ToString(), "Medicaid"),
        new(((int)Domain.Enums.PlanCategory.Medicare).ToString(), "Medicare"),
        new(((int)Domain.Enums.PlanCategory.MotorVehicleAccident).ToString(), "Motor Vehicle Accident"),
        new(((int)Domain.Enums.PlanCategory.RailroadMedicare).ToString(), "Railroad Medicare"),
        new(((int)Domain.Enums.PlanCategory.Tricare).ToString(), "Tricare"),
        new(((int)Domain.Enums.PlanCategory.WorkersCompensation).ToString(), "Workers' Compensation")
    ];

    public Task<List<ValueLabelDto>> Handle(GetPlanCategoriesLookupQuery request, CancellationToken cancellationToken)
    {
        // Completes synchronously by wrapping the shared static list in an already finished task,
        // so every call gets the same list instance.
        return Task.FromResult(Categories);
    }
}

/*
 * Answers the plan-product lookup from a fixed, static list of value/label pairs without querying
 * the database, and mirrors the plan-category lookup handler in shape.
 */
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Lookups.Queries.GetPlanProductsLookup;

public class GetPlanProductsLookupQueryHandler : IRequestHandler<GetPlanProductsLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// Each value is the PlanProduct member's integer rendered as a string, and its label is
    /// display text, so NotApplicable shows as "N/A"; entries keep the order written here.
    /// </summary>
    private static readonly List<ValueLabelDto> Products =
    [
        new(((int)Domain.Enums.PlanProduct.Individual).ToString(), "Individual"),
        new(((int)Domain.Enums.PlanProduct.Group).ToString(), "Group"),
        new(((int)Domain.Enums.PlanProduct.PartA_Hospital).ToString(), "Part A (Hospital)"),
        new(((int)Domain.Enums.PlanProduct.PartB_Professional).ToString(), "Part B (Professional)"),
        new(((int)Domain.Enums.PlanProduct.PartC_MedicareAdvantage).ToString(), "Part C (Medicare Advantage)"),
        new(((int)Domain.Enums.PlanProduct.PartD_Prescription).ToString(), "Part D (Prescription)"),
        new(((int)Domain.Enums.PlanProduct.CHAMPUS).ToString(), "CHAMPUS"),
        new(((int)Domain.Enums.PlanProduct.CHAMPVA).ToString(), "CHAMPVA"),
        new(((int)Domain.Enums.PlanProduct.NotApplicable).ToString(), "N/A")
    ];

    public Task<List<ValueLabelDto>> Handle(GetPlanProductsLookupQuery request, CancellationToken cancellationToken)
    {
        // Completes synchronously by returning the same static list instance in an already
        // finished task on every call.
        return Task.FromResult(Products);
    }
}

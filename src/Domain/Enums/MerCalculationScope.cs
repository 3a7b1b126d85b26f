/*
 * Whether a calculation covers the full allowed amount or plan responsibility only.
 */
namespace MeldaLix.Domain.Enums;

public enum MerCalculationScope
{
    FullAllowedAmount = 1,
    PlanResponsibilityOnly = 2
}

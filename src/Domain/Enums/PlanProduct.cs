/*
 * Plan product: individual, group, Medicare parts A to D, CHAMPUS, CHAMPVA or NotApplicable.
 */
namespace MeldaLix.Domain.Enums;

public enum PlanProduct
{
    Individual = 1,
    Group = 2,
    PartA_Hospital = 3,
    PartB_Professional = 4,
    PartC_MedicareAdvantage = 5,
    PartD_Prescription = 6,
    CHAMPUS = 7,
    CHAMPVA = 8,
    NotApplicable = 9
}

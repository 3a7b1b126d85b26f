/*
 * Plan type, HMO through Select, with NotApplicable as value 9.
 */
namespace MeldaLix.Domain.Enums;

public enum PlanType
{
    HMO = 1,
    PPO = 2,
    EPO = 3,
    POS = 4,
    Traditional = 5,
    ManagedCare = 6,
    Prime = 7,
    Select = 8,
    NotApplicable = 9
}

/*
 * How a plan is funded: fully insured, self-funded or NotApplicable.
 */
namespace MeldaLix.Domain.Enums;

public enum PlanFunding
{
    FullyInsured = 1,
    SelfFunded = 2,
    NotApplicable = 3
}

/*
 * Same names and values as CustomFeeScheduleScope: Billable 1, Expected 2.
 */
namespace MeldaLix.Domain.Enums;

public enum EntityFeeScheduleAmountKind
{
    Billable = 1,
    Expected = 2
}

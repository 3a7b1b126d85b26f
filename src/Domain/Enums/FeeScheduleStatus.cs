/*
 * Status of a fee schedule: Draft, Active or Inactive, numbered from 1.
 */
namespace MeldaLix.Domain.Enums;

public enum FeeScheduleStatus
{
    Draft = 1,
    Active = 2,
    Inactive = 3
}

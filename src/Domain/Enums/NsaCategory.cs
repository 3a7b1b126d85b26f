namespace MeldaLix.Domain.Enums;

/// <summary>
/// Which No Surprises Act protections apply to a plan; NotApplicable when none.
/// </summary>
public enum NsaCategory
{
    NotApplicable = 1,
    State = 2,
    Federal = 3
}

/*
 * Two rule kinds, Bundled and Reduction; value 0 matches no member.
 */
namespace MeldaLix.Domain.Enums;

public enum BundlingReductionRuleType
{
    Bundled = 1,
    Reduction = 2
}

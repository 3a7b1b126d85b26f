/*
 * Fee schedule kinds numbered from 1: PFS, IPPS, OPPS, ASC or Custom.
 */
namespace MeldaLix.Domain.Enums;

public enum ApplicabilityFeeScheduleApplied
{
    PFS = 1,
    IPPS = 2,
    OPPS = 3,
    ASC = 4,
    Custom = 5
}

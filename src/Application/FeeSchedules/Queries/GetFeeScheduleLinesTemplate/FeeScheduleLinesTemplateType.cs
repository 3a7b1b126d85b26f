/*
 * Four fee schedule line template kinds, one per IFeeScheduleImportService template getter.
 */
namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLinesTemplate;

public enum FeeScheduleLinesTemplateType {
    Medicare,
    UCR,
    MVA,
    WC
}

/*
 * Holds one entity's fee schedule settings as two parallel sets, billable and expected, each with
 * a strategy, an optional Medicare percent, an optional custom file name and a custom line count.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedule;

public record EntityFeeScheduleDto(
    Guid EntityId,
    CommercialInStrategy BillableCommercialInStrategy,
    decimal? BillableMedicarePercent,
    string? BillableCustomFsFileName,
    int BillableCustomLineCount,
    CommercialInStrategy ExpectedCommercialInStrategy,
    decimal? ExpectedMedicarePercent,
    string? ExpectedCustomFsFileName,
    int ExpectedCustomLineCount);

/*
 * Maps each applicability rule's PrimaryFeeScheduleId as a foreign key to FeeSchedule, with no
 * navigation property on either side. The only relation set here is the one through
 * PrimaryFeeScheduleId.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class FeeScheduleApplicabilityRuleConfiguration : IEntityTypeConfiguration<FeeScheduleApplicabilityRule>
{
    public void Configure(EntityTypeBuilder<FeeScheduleApplicabilityRule> builder)
    {
        // A fee schedule that rules still name cannot be deleted.
        builder.HasOne<FeeSchedule>()
            .WithMany()
            .HasForeignKey(r => r.PrimaryFeeScheduleId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}

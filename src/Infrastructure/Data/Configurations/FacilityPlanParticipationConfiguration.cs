using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class FacilityPlanParticipationConfiguration : IEntityTypeConfiguration<FacilityPlanParticipation>
{
    public void Configure(EntityTypeBuilder<FacilityPlanParticipation> builder)
    {
        // A payer that participations still name cannot be deleted.
        builder.HasOne(p => p.Payer)
            .WithMany()
            .HasForeignKey(p => p.PayerId)
            .OnDelete(DeleteBehavior.Restrict);
        // The participation stays with the payer and loses only its plan when the plan is deleted.
        builder.HasOne(p => p.Plan)
            .WithMany()
            .HasForeignKey(p => p.PlanId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}

/*
 * Maps the link from each facility to its entity through EntityId. The entity side has no
 * collection of facilities, so the relation can be reached only from the facility.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class FacilityConfiguration : IEntityTypeConfiguration<Facility>
{
    public void Configure(EntityTypeBuilder<Facility> builder)
    {
        // An entity that facilities still name cannot be deleted.
        builder.HasOne(f => f.Entity)
            .WithMany()
            .HasForeignKey(f => f.EntityId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}

using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class EntityLocationLinkConfiguration : IEntityTypeConfiguration<EntityLocationLink>
{
    public void Configure(EntityTypeBuilder<EntityLocationLink> builder)
    {
        // An entity that locations are still linked to cannot be deleted; a deleted location takes
        // its links with it.
        builder.HasOne(l => l.Entity)
            .WithMany(e => e.LocationLinks)
            .HasForeignKey(l => l.EntityId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}

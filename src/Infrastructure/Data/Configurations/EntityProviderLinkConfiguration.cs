using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class EntityProviderLinkConfiguration : IEntityTypeConfiguration<EntityProviderLink>
{
    public void Configure(EntityTypeBuilder<EntityProviderLink> builder)
    {
        // An entity that providers are still linked to cannot be deleted.
        builder.HasOne(l => l.Entity)
            .WithMany(e => e.ProviderLinks)
            .HasForeignKey(l => l.EntityId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}

using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class GeneralAuditLogConfiguration : IEntityTypeConfiguration<GeneralAuditLog>
{
    public void Configure(EntityTypeBuilder<GeneralAuditLog> builder)
    {
        // Deleting a user keeps the entries they made, without their name.
        builder.HasOne(l => l.PerformedByUser).WithMany().HasForeignKey(l => l.PerformedByUserId).OnDelete(DeleteBehavior.SetNull);
    }
}

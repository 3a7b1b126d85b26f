/*
 * Each skip log row is tied to an ARAnalysisSession through ArAnalysisSessionId, without
 * navigations; deleting the session cascades to its skip log rows.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class ArMerSkipLogConfiguration : IEntityTypeConfiguration<ArMerSkipLog>
{
    public void Configure(EntityTypeBuilder<ArMerSkipLog> builder)
    {
        builder.HasOne<ARAnalysisSession>().WithMany().HasForeignKey(s => s.ArAnalysisSessionId).OnDelete(DeleteBehavior.Cascade);
    }
}

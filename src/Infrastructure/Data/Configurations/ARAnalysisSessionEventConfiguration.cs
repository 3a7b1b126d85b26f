/*
 * Each session event row belongs to an ARAnalysisSession through SessionId, with no navigation
 * property on either side; deleting the session deletes its events.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class ARAnalysisSessionEventConfiguration : IEntityTypeConfiguration<ARAnalysisSessionEvent>
{
    public void Configure(EntityTypeBuilder<ARAnalysisSessionEvent> builder)
    {
        builder.HasOne<ARAnalysisSession>().WithMany().HasForeignKey(e => e.SessionId).OnDelete(DeleteBehavior.Cascade);
    }
}

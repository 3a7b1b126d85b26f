/*
 * Each diagnostic entry belongs to an ARAnalysisSession through SessionId, without navigation
 * properties; deleting the session removes all of its diagnostic entries with it.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class ArDiagnosticEntryConfiguration : IEntityTypeConfiguration<ArDiagnosticEntry>
{
    public void Configure(EntityTypeBuilder<ArDiagnosticEntry> builder)
    {
        builder.HasOne<ARAnalysisSession>().WithMany().HasForeignKey(e => e.SessionId).OnDelete(DeleteBehavior.Cascade);
    }
}

/*
 * Each stage summary hangs off an ARAnalysisSession through ARAnalysisSessionId, with no
 * navigation on either side; deleting the session removes its summaries as well.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class ARAnalysisStageSummaryConfiguration : IEntityTypeConfiguration<ARAnalysisStageSummary>
{
    public void Configure(EntityTypeBuilder<ARAnalysisStageSummary> builder)
    {
        builder.HasOne<ARAnalysisSession>().WithMany().HasForeignKey(s => s.ARAnalysisSessionId).OnDelete(DeleteBehavior.Cascade);
    }
}

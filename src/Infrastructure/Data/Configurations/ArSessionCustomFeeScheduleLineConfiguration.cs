/*
 * Each custom fee schedule line belongs to an ARAnalysisSession by ArAnalysisSessionId, with no
 * navigation collection on the session; deleting the session deletes its lines too.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class ArSessionCustomFeeScheduleLineConfiguration : IEntityTypeConfiguration<ArSessionCustomFeeScheduleLine>
{
    public void Configure(EntityTypeBuilder<ArSessionCustomFeeScheduleLine> builder)
    {
        builder.HasOne<ARAnalysisSession>().WithMany().HasForeignKey(l => l.ArAnalysisSessionId).OnDelete(DeleteBehavior.Cascade);
    }
}

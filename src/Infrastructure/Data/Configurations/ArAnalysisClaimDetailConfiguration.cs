/*
 * Each claim detail row is tied to an ARAnalysisSession by ArAnalysisSessionId, with no navigation
 * property on either side; deleting the session deletes its details too.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class ArAnalysisClaimDetailConfiguration : IEntityTypeConfiguration<ArAnalysisClaimDetail>
{
    public void Configure(EntityTypeBuilder<ArAnalysisClaimDetail> builder)
    {
        builder.HasOne<ARAnalysisSession>().WithMany().HasForeignKey(d => d.ArAnalysisSessionId).OnDelete(DeleteBehavior.Cascade);
    }
}

/*
 * Gives each organization at most one settings row through a unique index on OrganizationId, so
 * inserting a second row for the same organization fails.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class OrganizationSettingConfiguration : IEntityTypeConfiguration<OrganizationSetting>
{
    public void Configure(EntityTypeBuilder<OrganizationSetting> builder)
    {
        builder.HasIndex(s => s.OrganizationId).IsUnique();
    }
}

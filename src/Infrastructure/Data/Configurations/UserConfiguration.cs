/*
 * Maps User.RoleId as the foreign key behind the RoleEntity navigation. Role has no collection of
 * users, and the delete behaviour is left to EF Core's conventions.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Data.Configurations;

public class UserConfiguration : IEntityTypeConfiguration<User>
{
    public void Configure(EntityTypeBuilder<User> builder)
    {
        builder.HasOne(u => u.RoleEntity).WithMany().HasForeignKey(u => u.RoleId);
    }
}

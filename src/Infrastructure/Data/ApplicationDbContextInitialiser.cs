using MeldaLix.Domain.Constants;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Data;

/// <summary>
/// Creates the schema from the model when the database has none, then adds the reference rows
/// the code expects and that are missing.
/// </summary>
public class ApplicationDbContextInitialiser
{
    private readonly ApplicationDbContext _context;

    public ApplicationDbContextInitialiser(ApplicationDbContext context)
    {
        _context = context;
    }

    public async Task InitialiseAsync(CancellationToken cancellationToken = default)
    {
        await _context.Database.EnsureCreatedAsync(cancellationToken);
        await SeedAsync(cancellationToken);
    }

    private async Task SeedAsync(CancellationToken cancellationToken)
    {
        var codes = await _context.FinancialModifiers.Select(m => m.ModifierCode).ToListAsync(cancellationToken);
        foreach (var modifier in FinancialModifierCode.List.Where(m => !codes.Contains(m.Name)))
        {
            _context.FinancialModifiers.Add(new FinancialModifier
            {
                Id = Guid.NewGuid(),
                ModifierCode = modifier.Name,
                Factor = modifier.Factor,
                Description = modifier.Description,
                IsActive = true
            });
        }

        var roles = await _context.Roles.Select(r => r.Name).ToListAsync(cancellationToken);
        foreach (var role in new[] { Roles.SuperAdmin, Roles.Admin, Roles.User }.Where(r => !roles.Contains(r)))
        {
            _context.Roles.Add(new Role { Id = Guid.NewGuid(), Name = role });
        }

        await _context.SaveChangesAsync(cancellationToken);
    }
}

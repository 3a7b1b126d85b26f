/*
 * Prepares a database for first use. InitialiseAsync creates the schema when there is none, then
 * adds the financial modifiers, the three built-in roles and the module names that are not yet
 * stored. Every check is by name against what is already stored, so running it again adds nothing
 * twice. Those rows are saved before the first user is seeded, and that step finds its role by
 * querying the database. The first user and its organization come from the FirstUser configuration
 * section and are added only while the database holds no user at all.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Constants;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace MeldaLix.Infrastructure.Data;

/// <summary>
/// Creates the schema from the model when the database has none, then adds the reference rows
/// the code expects and that are missing.
/// </summary>
public class ApplicationDbContextInitialiser
{
    /// <summary>
    /// The application's areas that role permissions and user access are given for.
    /// </summary>
    private static readonly string[] ModuleNames =
    [
        "Organization", "Users", "Roles", "Security", "Audit Logs", "Payers", "Plans", "Entities",
        "Providers", "Locations", "Facilities", "Participations", "Fee Schedules", "Code Sets",
        "Billing Rules", "Insurance A/R Analysis"
    ];

    private readonly ApplicationDbContext _context;
    private readonly IPasswordHasher _passwordHasher;
    private readonly IConfiguration _configuration;

    public ApplicationDbContextInitialiser(ApplicationDbContext context, IPasswordHasher passwordHasher, IConfiguration configuration)
    {
        _context = context;
        _passwordHasher = passwordHasher;
        _configuration = configuration;
    }

    public async Task InitialiseAsync(CancellationToken cancellationToken = default)
    {
        // Creates the database and its tables only when they are absent and applies no migrations;
        // an existing schema is left as it is, and seeding still runs.
        await _context.Database.EnsureCreatedAsync(cancellationToken);
        await SeedAsync(cancellationToken);
    }

    private async Task SeedAsync(CancellationToken cancellationToken)
    {
        // The stored codes are read once, and each listed code missing from them is added; a code
        // already stored keeps its own factor and description even if the list's values differ.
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
        // A role counts as present when any stored role has the same name, whatever organization
        // that role belongs to.
        foreach (var role in new[] { Roles.SuperAdmin, Roles.Admin, Roles.User }.Where(r => !roles.Contains(r)))
        {
            _context.Roles.Add(new Role { Id = Guid.NewGuid(), Name = role });
        }

        var modules = await _context.Modules.Select(m => m.Name).ToListAsync(cancellationToken);
        foreach (var module in ModuleNames.Where(m => !modules.Contains(m)))
        {
            _context.Modules.Add(new Module { Id = Guid.NewGuid(), Name = module });
        }

        // The new roles must be saved here, because SeedFirstUserAsync finds the SuperAdmin role
        // with a database query, and a query does not see rows that are only tracked.
        await _context.SaveChangesAsync(cancellationToken);
        await SeedFirstUserAsync(cancellationToken);
    }

    /// <summary>
    /// A database with no user gets the organization and SuperAdmin that FirstUser in the settings
    /// names, so that it can be signed in to.
    /// </summary>
    private async Task SeedFirstUserAsync(CancellationToken cancellationToken)
    {
        var settings = _configuration.GetSection("FirstUser");
        var email = settings["Email"];
        var password = settings["Password"];
        // A blank e-mail or password turns the step off. IgnoreQueryFilters makes users that a
        // global query filter would hide still count as existing users.
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password)
            || await _context.Users.IgnoreQueryFilters().AnyAsync(cancellationToken))
            return;

        // Without OrganizationName the organization takes the e-mail address as its name.
        var organization = new Organization { Id = Guid.NewGuid(), Name = settings["OrganizationName"] ?? email, IsActive = true };
        // SingleAsync throws unless exactly one SuperAdmin role without an organization exists;
        // the role SeedAsync adds sets no organization.
        var role = await _context.Roles.SingleAsync(r => r.Name == Roles.SuperAdmin && r.OrganizationId == null, cancellationToken);
        _context.Organizations.Add(organization);
        _context.Users.Add(new User
        {
            Id = Guid.NewGuid(),
            UserName = email,
            Email = email,
            HashedPassword = _passwordHasher.Hash(password),
            Status = UserStatus.Active,
            OrganizationId = organization.Id,
            RoleId = role.Id,
            Role = role.Name
        });

        // The organization and its user are stored by the same save.
        await _context.SaveChangesAsync(cancellationToken);
    }
}

/*
 * Registers the infrastructure services in one extension method: the PostgreSQL database context
 * and its initialiser, options bound from configuration sections, identity and e-mail services,
 * file storage and imports, and the A/R analysis pipeline. The lifetimes follow from dependencies.
 * Anything that takes the context is scoped, because the context itself is scoped. Singletons must
 * not take scoped services in their constructors. The diagnostics implementation is not fixed at
 * startup; it is chosen in each scope from the options current at that time.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.InsuranceArAnalysis;
using MeldaLix.Application.Support.Common;
using MeldaLix.Infrastructure.ArAnalysis;
using MeldaLix.Infrastructure.Data;
using MeldaLix.Infrastructure.Email;
using MeldaLix.Infrastructure.Identity;
using MeldaLix.Infrastructure.Storage;
using MeldaLix.Infrastructure.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace MeldaLix.Infrastructure;

public static class DependencyInjection
{
    /// <summary>
    /// Call this once while the service collection is built; the Npgsql switch it sets is
    /// process-wide from that moment.
    /// </summary>
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        // Dates of any kind are stored as timestamp without time zone, as SQL Server's datetime2 took them.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        // The connection string is read from the built configuration, so settings a host adds
        // after this call (as the tests' own database) are the ones used.
        services.AddDbContext<ApplicationDbContext>((provider, options) => options.UseNpgsql(
            provider.GetRequiredService<IConfiguration>().GetConnectionString("DefaultConnection")
            ?? throw new InvalidOperationException("ConnectionStrings:DefaultConnection is not set.")));
        // The interface resolves to the same scoped ApplicationDbContext instance, so code that
        // asks for the interface and code that asks for the class share one change tracker within
        // a scope.
        services.AddScoped<IApplicationDbContext>(provider => provider.GetRequiredService<ApplicationDbContext>());
        // Scoped because it takes the scoped context, so it has to be resolved from a scope before
        // InitialiseAsync is called.
        services.AddScoped<ApplicationDbContextInitialiser>();
        // Services that take TimeProvider read "now" from this registration, so replacing it
        // changes the clock they see.
        services.AddSingleton(TimeProvider.System);

        // The option classes are bound when first requested. An IOptions value then stays fixed
        // for the process, while IOptionsSnapshot is read again in each scope.
        services.Configure<JwtSettings>(configuration.GetSection(JwtSettings.SectionName));
        services.Configure<EmailSettings>(configuration.GetSection(EmailSettings.SectionName));
        services.Configure<ClientAppSettings>(configuration.GetSection(ClientAppSettings.SectionName));
        // These two singletons are shared by every request, so they must hold no per-request
        // state.
        services.AddSingleton<IPasswordHasher, PasswordHasher>();
        services.AddSingleton<IJwtTokenService, JwtTokenService>();
        services.AddScoped<IAuthenticationService, AuthenticationService>();
        services.AddScoped<IAuthenticatorService, AuthenticatorService>();
        services.AddScoped<IIdentityService, IdentityService>();
        services.AddScoped<ICurrentUserContextService, CurrentUserContextService>();
        services.AddScoped<ICurrentOrganizationIdProvider, CurrentOrganizationIdProvider>();
        services.AddScoped<IUserLastAccessService, UserLastAccessService>();
        services.AddScoped<ISessionSettingsService, SessionSettingsService>();
        // Transient, so each resolution builds a new EmailService, which reads EmailSettings in
        // its constructor.
        services.AddTransient<IEmailService, EmailService>();
        services.AddSingleton<IEmailTemplateLoader, EmailTemplateLoader>();
        services.AddSingleton<IInviteLinkGenerator, InviteLinkGenerator>();
        services.AddSingleton<ICustomFeeScheduleParser, CustomFeeScheduleParser>();
        services.Configure<SupportSettings>(configuration.GetSection(SupportSettings.SectionName));
        services.AddSingleton<IFileStorageService, LocalFileStorageService>();
        services.AddScoped<IFeeScheduleImportService, FeeScheduleImportService>();
        services.AddScoped<IZipGeoMappingImportService, ZipGeoMappingImportService>();

        services.AddScoped<IArIntakeValidationService, ArIntakeValidationService>();
        services.AddScoped<IArAnalysisFileService, ArAnalysisFileService>();
        services.AddScoped<IArSessionEventLogger, ArSessionEventLogger>();
        services.Configure<ArDiagnosticsOptions>(configuration.GetSection(ArDiagnosticsOptions.SectionName));
        // Decided per scope from IOptionsSnapshot. With Enabled set, ActivatorUtilities builds
        // ArCalculationDiagnostics and fills its constructor from the container. Otherwise
        // NoOpArCalculationDiagnostics is used. A changed Enabled value reaches later scopes when
        // the configuration reloads.
        services.AddScoped<IArCalculationDiagnostics>(provider =>
            provider.GetRequiredService<IOptionsSnapshot<ArDiagnosticsOptions>>().Value.Enabled
                ? ActivatorUtilities.CreateInstance<ArCalculationDiagnostics>(provider)
                : new NoOpArCalculationDiagnostics());
        services.AddScoped<IFeeScheduleSelectionService, FeeScheduleSelectionService>();
        services.AddScoped<IArNoPayDenialService, ArNoPayDenialService>();
        services.AddScoped<IArPriorityTierService, ArPriorityTierService>();
        services.AddScoped<IArMerCalculationService, ArMerCalculationService>();
        // These three are registered as concrete classes, so consumers must ask for the class
        // itself and not for an interface.
        services.AddScoped<ArClaimCategorizer>();
        services.AddScoped<ArValueCalculator>();
        services.AddScoped<ArValueStage>();
        services.AddScoped<IArDryRunService, ArDryRunService>();
        services.AddScoped<IArAnalysisPipelineService, ArAnalysisPipelineService>();
        services.AddScoped<IArAnalysisSessionOrganizationResolver, ArAnalysisSessionOrganizationResolver>();
        // These two live for the whole process; as singletons they must not take the scoped
        // database context or other scoped services in their constructors.
        services.AddSingleton<IArAnalysisPipelineResumer, ArAnalysisPipelineResumer>();
        services.AddSingleton<IPipelineProgressNotifier, PipelineProgressNotifier>();

        // Returns the same collection so that registration calls can be chained.
        return services;
    }
}

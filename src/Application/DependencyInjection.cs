/*
 * Registers the AutoMapper profiles, FluentValidation validators and MediatR handlers found in
 * this assembly, plus two pipeline behaviours.
 */
using System.Reflection;
using MeldaLix.Application.Common.Behaviours;
using Microsoft.Extensions.DependencyInjection;

namespace MeldaLix.Application;

public static class DependencyInjection
{
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        var assembly = Assembly.GetExecutingAssembly();

        services.AddAutoMapper(_ => { }, assembly);
        services.AddValidatorsFromAssembly(assembly);
        services.AddMediatR(cfg =>
        {
            cfg.RegisterServicesFromAssembly(assembly);
            // Behaviours run in registration order, so authorization is checked before validation.
            cfg.AddOpenBehavior(typeof(AuthorizationBehaviour<,>));
            cfg.AddOpenBehavior(typeof(ValidationBehaviour<,>));
        });

        return services;
    }
}

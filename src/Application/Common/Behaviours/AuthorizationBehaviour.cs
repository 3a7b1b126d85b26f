using System.Reflection;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Security;

namespace MeldaLix.Application.Common.Behaviours;

/// <summary>
/// Enforces the [Authorize] attributes of a request: no signed-in user is unauthorized; a user in
/// none of the named roles, or failing a named policy, is forbidden.
/// </summary>
public class AuthorizationBehaviour<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    where TRequest : notnull
{
    private readonly IUser _user;
    private readonly IIdentityService _identityService;

    public AuthorizationBehaviour(IUser user, IIdentityService identityService)
    {
        _user = user;
        _identityService = identityService;
    }

    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        var authorizeAttributes = request.GetType().GetCustomAttributes<AuthorizeAttribute>().ToList();
        if (authorizeAttributes.Count == 0)
            return await next();

        if (_user.Id == null)
            throw new UnauthorizedAccessException();

        // Within one attribute the roles are alternatives; every attribute must be satisfied.
        foreach (var attribute in authorizeAttributes.Where(a => !string.IsNullOrWhiteSpace(a.Roles)))
        {
            var authorized = false;
            foreach (var role in attribute.Roles.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (await _identityService.IsInRoleAsync(_user.Id, role))
                {
                    authorized = true;
                    break;
                }
            }

            if (!authorized)
                throw new ForbiddenAccessException();
        }

        foreach (var attribute in authorizeAttributes.Where(a => !string.IsNullOrWhiteSpace(a.Policy)))
        {
            if (!await _identityService.AuthorizeAsync(_user.Id, attribute.Policy))
                throw new ForbiddenAccessException();
        }

        return await next();
    }
}

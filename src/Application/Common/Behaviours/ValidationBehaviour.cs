/*
 * A MediatR pipeline step that runs every FluentValidation validator registered for the request
 * before calling the next step. All errors are gathered into one application ValidationException,
 * so the handler does not run on invalid input. When no validators are registered, the request
 * passes straight through.
 */
using FluentValidation;
using MediatR;

namespace MeldaLix.Application.Common.Behaviours;

public class ValidationBehaviour<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
{
    private readonly IEnumerable<IValidator<TRequest>> _validators;

    public ValidationBehaviour(IEnumerable<IValidator<TRequest>> validators)
    {
        _validators = validators;
    }

    public async Task<TResponse> Handle(
        TRequest request,
        RequestHandlerDelegate<TResponse> next,
        CancellationToken cancellationToken)
    {
        if (_validators.Any())
        {
            // Validators run concurrently, each with its own context, and all are awaited, so the
            // errors from every validator are reported rather than only the first failure.
            var validationResults = await Task.WhenAll(
                _validators.Select(v => v.ValidateAsync(new ValidationContext<TRequest>(request), cancellationToken)));

            // Collect validation errors
            var failures = validationResults
                .Where(r => r.Errors.Any())
                .SelectMany(r => r.Errors)
                .ToList();

            if (failures.Count > 0)
            {
                // Throw validation exception
                throw new Exceptions.ValidationException(failures);
            }
        }

        return await next();
    }
}

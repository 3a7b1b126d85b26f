using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArIntakeTemplate;

/// <summary>
/// Builds the bulk-upload template a user downloads to fill in before pushing orders
/// through the AR intake. Thin wrapper over IArIntakeValidationService.
///
/// No organization scope: the template is static (it never carries tenant data), so
/// no organization-access check is made here.
/// </summary>
public class GetArIntakeTemplateQueryHandler
    : IRequestHandler<GetArIntakeTemplateQuery, ArIntakeTemplateResponse>
{
    private readonly IArIntakeValidationService _validationService;

    /// <summary>
    /// The handler holds no state beyond the service, so every request gets the same template.
    /// </summary>
    public GetArIntakeTemplateQueryHandler(IArIntakeValidationService validationService)
    {
        _validationService = validationService;
    }

    /// <summary>
    /// Delegates to the validation service.
    /// </summary>
    public Task<ArIntakeTemplateResponse> Handle(
        GetArIntakeTemplateQuery request,
        CancellationToken cancellationToken)
    {
        // The request carries no parameters, and the cancellation token is passed through so the
        // service can stop early.
        return _validationService.GetIntakeTemplateAsync(cancellationToken);
    }

}

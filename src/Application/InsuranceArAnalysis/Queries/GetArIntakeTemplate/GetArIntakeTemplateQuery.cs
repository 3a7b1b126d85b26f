/*
 * Parameterless MediatR request whose handler returns an ArIntakeTemplateResponse.
 */
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArIntakeTemplate;

public record GetArIntakeTemplateQuery : IRequest<ArIntakeTemplateResponse>;

/*
 * MediatR query for one financial modifier by Id, answered with the shared FinancialModifierDto.
 */
using MediatR;
using MeldaLix.Application.FinancialModifiers.Queries.GetFinancialModifiers;

namespace MeldaLix.Application.FinancialModifiers.Queries.GetFinancialModifierById;

public record GetFinancialModifierByIdQuery(Guid Id) : IRequest<FinancialModifierDto>;

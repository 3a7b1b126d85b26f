/*
 * Asks for the fee schedule lines template of the given type.
 */
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLinesTemplate;

public record GetFeeScheduleLinesTemplateQuery(FeeScheduleLinesTemplateType TemplateType) : IRequest<FeeScheduleTemplateResponse>;

/*
 * Parameterless MediatR request; its handler's response type is a list of ValueLabelDto items.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetParticipationSourcesLookup;

public record GetParticipationSourcesLookupQuery : IRequest<List<ValueLabelDto>>;

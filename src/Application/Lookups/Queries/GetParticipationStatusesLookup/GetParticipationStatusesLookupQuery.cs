/*
 * Parameterless MediatR request; its handler must produce a list of ValueLabelDto items.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetParticipationStatusesLookup;

public record GetParticipationStatusesLookupQuery : IRequest<List<ValueLabelDto>>;

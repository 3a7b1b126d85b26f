/*
 * Parameterless MediatR request whose handler must answer with a ValueLabelDto list.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetNsaCategoriesLookup;

public record GetNsaCategoriesLookupQuery : IRequest<List<ValueLabelDto>>;

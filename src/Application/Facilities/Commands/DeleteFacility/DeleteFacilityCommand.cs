/*
 * MediatR request naming one facility by Id; its answer is a Result without a value.
 */
using Ardalis.Result;
using MediatR;
namespace MeldaLix.Application.Facilities.Commands.DeleteFacility;
public record DeleteFacilityCommand(Guid Id) : IRequest<Result>;

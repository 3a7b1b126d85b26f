/*
 * MediatR request with an Id and facility fields, answered by a Result without a value.
 */
using Ardalis.Result;
using MediatR;
namespace MeldaLix.Application.Facilities.Commands.UpdateFacility;
/// <summary>
/// Unlike the create command, IsActive has no default here and must be passed.
/// </summary>
public record UpdateFacilityCommand(Guid Id, string Name, string FacilityType, string AddressLine1,
    string? AddressLine2, string ZipCode, Guid EntityId, string? PosCode, bool IsActive) : IRequest<Result>;

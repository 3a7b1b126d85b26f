/*
 * MediatR request that names one mapping by its Guid and expects no response value.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Commands.DeleteZipGeoMapping;

public record DeleteZipGeoMappingCommand(Guid Id) : IRequest;

/*
 * Requests creation of an NDC code and yields a Guid; only the value and description are required,
 * and IsActive defaults to true.
 */
namespace MeldaLix.Application.NdcCodes.Commands.CreateNdcCode;

public record CreateNdcCodeCommand(
    string NdcCodeValue,
    string Description,
    string? PackageSize = null,
    string? UnitOfMeasure = null,
    DateTime? EffectiveStartDate = null,
    DateTime? EffectiveEndDate = null,
    bool IsActive = true
) : IRequest<Guid>;

/*
 * MediatR request to create an ICD code, answered with a Guid.
 */
using MediatR;

namespace MeldaLix.Application.IcdCodes.Commands.CreateIcdCode;

/// <summary>
/// Omitted arguments give Version ICD-10, no effective dates, billable and active.
/// </summary>
public record CreateIcdCodeCommand(
    string Code,
    string Description,
    string Version = "ICD-10",
    DateTime? EffectiveStartDate = null,
    DateTime? EffectiveEndDate = null,
    bool IsBillable = true,
    bool IsActive = true) : IRequest<Guid>;

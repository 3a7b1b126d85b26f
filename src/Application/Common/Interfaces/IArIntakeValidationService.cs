using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Common.Interfaces;

public interface IArIntakeValidationService
{
    /// <summary>
    /// The file name is passed alongside the stream so validation can depend on it as well as on
    /// the content.
    /// </summary>
    Task<ArIntakeValidationResult> ValidateAsync(Stream intakeStream, string fileName, CancellationToken cancellationToken = default);
    /// <summary>Returns the latest Excel template for file intake (column names and sample rows).</summary>
    Task<ArIntakeTemplateResponse> GetIntakeTemplateAsync(CancellationToken cancellationToken = default);
}

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Service interface for importing fee schedule lines from Excel files.
/// </summary>
public interface IFeeScheduleImportService {
    /// <summary>
    /// Imports fee schedule lines from an Excel file.
    /// </summary>
    /// <param name="feeScheduleId">The fee schedule ID to associate the lines with.</param>
    /// <param name="fileStream">The Excel file stream.</param>
    /// <param name="fileName">The file name.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<FeeScheduleLineImportResult> ImportLinesAsync(
        Guid feeScheduleId,
        Stream fileStream,
        string fileName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a blank Excel template for Medicare Fee Schedule lines import.
    /// </summary>
    byte[] GetMedicareLinesTemplate();

    /// <summary>
    /// Gets a blank Excel template for UCR Fee Schedule lines import.
    /// </summary>
    byte[] GetUCRLinesTemplate();

    /// <summary>
    /// Gets a blank Excel template for MVA Fee Schedule lines import.
    /// </summary>
    byte[] GetMVALinesTemplate();

    /// <summary>
    /// Gets a blank Excel template for WC Fee Schedule lines import.
    /// </summary>
    byte[] GetWCLinesTemplate();
}

/*
 * Pairs one file stream with its name within multi-file uploads.
 */
namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPmSourceReports;

public record PmFileInput(Stream Stream, string FileName);

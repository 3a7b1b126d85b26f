/*
 * Four counts summarising a provider participation upload for preview.
 */
namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadProviderParticipationNotFoundFile;

public record ProviderParticipationUploadPreviewDto(
    int TotalCombos,
    int InNetworkCount,
    int OutOfNetworkCount,
    int UnfilledCount);

using System.Text.Json;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Common.Helpers;

/// <summary>
/// Keeps the pipeline stages a user has acknowledged on the session, as a JSON array of stage names.
/// Acknowledge and Unacknowledge return whether the session changed, so callers save only then.
/// </summary>
public static class StageAcknowledgmentHelper
{
    public static bool IsAcknowledged(ARAnalysisSession session, ArAnalysisPipelineStage stage)
        => Read(session).Contains(stage.ToString());

    public static bool Acknowledge(ARAnalysisSession session, ArAnalysisPipelineStage stage)
    {
        var stages = Read(session);
        if (!stages.Add(stage.ToString()))
            return false;
        session.AcknowledgedStagesJson = JsonSerializer.Serialize(stages);
        return true;
    }

    public static bool Unacknowledge(ARAnalysisSession session, ArAnalysisPipelineStage stage)
    {
        var stages = Read(session);
        if (!stages.Remove(stage.ToString()))
            return false;
        session.AcknowledgedStagesJson = JsonSerializer.Serialize(stages);
        return true;
    }

    private static HashSet<string> Read(ARAnalysisSession session)
        => string.IsNullOrWhiteSpace(session.AcknowledgedStagesJson)
            ? new HashSet<string>()
            : JsonSerializer.Deserialize<HashSet<string>>(session.AcknowledgedStagesJson) ?? new HashSet<string>();
}

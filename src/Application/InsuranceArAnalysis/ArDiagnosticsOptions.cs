namespace MeldaLix.Application.InsuranceArAnalysis;

/// <summary>
/// Settings section "ArDiagnostics": when Enabled, the value calculation records its steps per
/// claim and line and stores them at the end of each pipeline run.
/// </summary>
public class ArDiagnosticsOptions
{
    public const string SectionName = "ArDiagnostics";

    public bool Enabled { get; set; }
}

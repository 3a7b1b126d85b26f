namespace MeldaLix.Application.Common.Models;

/// <summary>
/// One option of a drop-down: the value sent back and the text shown.
/// </summary>
public record ValueLabelDto(string Value, string Label);

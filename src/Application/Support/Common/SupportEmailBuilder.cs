/*
 * Builds the HTML bodies for support and feature request emails and turns uploaded attachment DTOs
 * into email attachments. The two body builders append a fixed heading, labelled rows and text
 * sections, then a shared context block with the submitting user, browser string and current UTC
 * time. Every submitted value passes through Row or SectionBlock, which HTML-encode it and show an
 * em dash when it is blank. MapAttachments and Truncate stand apart from the body builders.
 */
using System.Net;
using System.Text;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Support.Common;

/// <summary>
/// Shared HTML and attachment mapping for support/feature request emails.
/// </summary>
internal static class SupportEmailBuilder
{
    /// <summary>
    /// Returns an empty list for null or empty input, and otherwise one attachment per entry with
    /// decodable Base64 content, so the result can be shorter than the source.
    /// </summary>
    public static IReadOnlyList<EmailAttachment> MapAttachments(IReadOnlyList<SupportAttachmentDto>? source)
    {
        if (source is null || source.Count == 0)
            return Array.Empty<EmailAttachment>();

        var list = new List<EmailAttachment>(source.Count);
        foreach (var s in source)
        {
            // Null entries and blank content are skipped silently rather than reported.
            if (s is null || string.IsNullOrWhiteSpace(s.ContentBase64))
                continue;

            // Strips a data-URL style prefix: everything up to and including the first comma is
            // dropped, so "data:...;base64,payload" becomes "payload"; content without a comma is
            // used as is.
            var base64 = s.ContentBase64.Contains(',')
                ? s.ContentBase64[(s.ContentBase64.IndexOf(',') + 1)..]
                : s.ContentBase64;
            byte[] bytes;
            // Invalid Base64 skips only this attachment instead of failing the whole email.
            try
            {
                bytes = Convert.FromBase64String(base64);
            }
            catch
            {
                continue;
            }

            // A missing type or name falls back to a generic default so the attachment can still
            // be sent.
            var mime = string.IsNullOrWhiteSpace(s.MimeType) ? "application/octet-stream" : s.MimeType;
            var name = string.IsNullOrWhiteSpace(s.FileName) ? "attachment" : s.FileName;
            list.Add(new EmailAttachment(name, bytes, mime));
        }

        return list;
    }

    public static string BuildContactBody(
        string subject,
        string category,
        string priority,
        string contactEmail,
        string description,
        string? userAgent,
        User? user)
    {
        var sb = new StringBuilder();
        sb.Append("<!DOCTYPE html><html><body style=\"font-family: Arial, sans-serif; color:#111827;\">");
        sb.Append("<h2 style=\"color:#0066CC; margin:0 0 12px;\">New Support Request</h2>");
        sb.Append(Row("Subject", subject));
        sb.Append(Row("Category", category));
        sb.Append(Row("Priority", string.IsNullOrWhiteSpace(priority) ? "—" : priority));
        sb.Append(Row("Contact Email", contactEmail));
        sb.Append(SectionBlock("Description", description));
        sb.Append("<hr style=\"margin:16px 0;border:none;border-top:1px solid #E5E7EB;\">");
        sb.Append(BuildContextBlock(user, userAgent));
        sb.Append("</body></html>");
        return sb.ToString();
    }

    public static string BuildFeatureBody(
        string title,
        string priority,
        string frequency,
        string contactEmail,
        string description,
        string problemStatement,
        string? useCase,
        string? userAgent,
        User? user)
    {
        var sb = new StringBuilder();
        sb.Append("<!DOCTYPE html><html><body style=\"font-family: Arial, sans-serif; color:#111827;\">");
        sb.Append("<h2 style=\"color:#0066CC; margin:0 0 12px;\">New Feature Request</h2>");
        sb.Append(Row("Title", title));
        sb.Append(Row("Priority", string.IsNullOrWhiteSpace(priority) ? "—" : priority));
        sb.Append(Row("Frequency", string.IsNullOrWhiteSpace(frequency) ? "—" : frequency));
        sb.Append(Row("Contact Email", contactEmail));
        sb.Append(SectionBlock("Description", description));
        sb.Append(SectionBlock("Problem Statement", problemStatement));
        // The use case is optional and its whole section is left out when blank, whereas a blank
        // description or problem statement still renders with an em dash.
        if (!string.IsNullOrWhiteSpace(useCase))
            sb.Append(SectionBlock("Use Case / Benefit", useCase));
        sb.Append("<hr style=\"margin:16px 0;border:none;border-top:1px solid #E5E7EB;\">");
        sb.Append(BuildContextBlock(user, userAgent));
        sb.Append("</body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// Returns an empty string for null, the value unchanged when it fits, and otherwise the first
    /// max-1 characters plus an ellipsis, so the result is exactly max characters; with max 5,
    /// "abcdefgh" becomes "abcd…".
    /// </summary>
    public static string Truncate(string? value, int max)
    {
        if (string.IsNullOrEmpty(value)) return value ?? string.Empty;
        return value.Length <= max ? value : value[..(max - 1)] + "…";
    }

    private static string BuildContextBlock(User? user, string? userAgent)
    {
        var sb = new StringBuilder();
        sb.Append("<h3 style=\"color:#6B7280; font-size:13px; text-transform:uppercase; letter-spacing:.04em; margin:0 0 8px;\">Context</h3>");

        // Account details appear only when a user is known; otherwise the block shows just the
        // browser string, if any, and the time.
        if (user is not null)
        {
            sb.Append(Row("User", user.UserName));
            sb.Append(Row("User ID", user.Id.ToString()));
            sb.Append(Row("Account Email", user.Email));
        }

        if (!string.IsNullOrWhiteSpace(userAgent))
            sb.Append(Row("Browser / Device", userAgent));
        // The "u" format gives a sortable UTC timestamp ending in Z, taken when the body is built.
        sb.Append(Row("Submitted (UTC)", DateTime.UtcNow.ToString("u")));

        return sb.ToString();
    }

    private static string Row(string label, string value)
    {
        // Both label and value are HTML-encoded so submitted text cannot add markup to the email.
        var safe = string.IsNullOrWhiteSpace(value) ? "—" : WebUtility.HtmlEncode(value);
        return $"<p style=\"margin:4px 0;font-size:14px;\"><strong style=\"color:#374151;\">{WebUtility.HtmlEncode(label)}:</strong> <span style=\"color:#111827;\">{safe}</span></p>";
    }

    private static string SectionBlock(string label, string value)
    {
        // Encoding runs before the newline replacement so the inserted br tags are not themselves
        // escaped.
        var safeValue = string.IsNullOrWhiteSpace(value) ? "—" : WebUtility.HtmlEncode(value).Replace("\n", "<br>");
        return $"<div style=\"margin:12px 0;\"><p style=\"margin:0 0 4px;font-size:13px;color:#6B7280;text-transform:uppercase;letter-spacing:.04em;\">{WebUtility.HtmlEncode(label)}</p><div style=\"font-size:14px;line-height:1.5;color:#111827;background:#F9FAFB;border:1px solid #E5E7EB;border-radius:6px;padding:10px;\">{safeValue}</div></div>";
    }
}

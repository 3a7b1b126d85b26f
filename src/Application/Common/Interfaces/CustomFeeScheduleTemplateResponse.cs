/*
 * Custom fee schedule template file: bytes, file name and content type.
 */
namespace MeldaLix.Application.Common.Interfaces;

public record CustomFeeScheduleTemplateResponse(byte[] Content, string FileName, string ContentType);

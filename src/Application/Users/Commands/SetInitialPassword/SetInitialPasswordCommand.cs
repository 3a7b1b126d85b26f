using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Users.Commands.SetInitialPassword;

/// <summary>
/// Token is the one from the invite mail's set-password link; it needs no sign-in.
/// </summary>
public record SetInitialPasswordCommand(
    string Token,
    string NewPassword,
    string ConfirmPassword) : IRequest<Result>;

// Stand-in for the results server (not part of this product): sign-in.
using System.Security.Cryptography;

namespace EvnoVik.Stubs;

public static class AuthEndpoints
{
    public static void MapAuth(this WebApplication app)
    {
        // A plain 401 on a wrong password, so the client shows its own "not signed in" text.
        app.MapPost("api/auth/login", (Login login, State state) =>
        {
            var user = state.Users.FirstOrDefault(u => u.UserName == login.UserName && u.Password == login.Password);
            if (user is null) return Results.Unauthorized();
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            state.Tokens[token] = user;
            return Results.Ok(new { accessToken = token, expiresAt = DateTimeOffset.UtcNow.AddHours(12), user.UserName, user.DisplayName, user.Roles });
        });
    }

    private sealed record Login(string UserName, string Password);
}

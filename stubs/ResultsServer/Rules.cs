// Stand-in for the results server (not part of this product): the rules every call follows.
using System.Security.Claims;
using EvnoVik.Domain.Common;

namespace EvnoVik.Stubs;

public static class Rules
{
    /// <summary>Errors as ProblemDetails, sign-in for writes, and the Idempotency-Key of queued saves.</summary>
    public static void UseRules(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<State>();

        // A broken domain rule answers 409 with the rule's text as detail, never 500; an unknown id 404.
        app.Use(async (ctx, next) =>
        {
            try
            {
                await next(ctx);
            }
            catch (Exception ex) when (ex is DomainException or KeyNotFoundException)
            {
                await Results.Problem(detail: ex.Message, statusCode: ex is DomainException ? 409 : 404).ExecuteAsync(ctx);
            }
        });

        // The bearer token of a sign-in names the user and the roles; a write to api/ without one answers 401.
        app.Use(async (ctx, next) =>
        {
            var header = ctx.Request.Headers.Authorization.ToString();
            if (header.StartsWith("Bearer ") && state.Tokens.TryGetValue(header[7..], out var user))
            {
                ctx.User = new ClaimsPrincipal(new ClaimsIdentity(
                    [new(ClaimTypes.Name, user.UserName), .. user.Roles.Select(r => new Claim(ClaimTypes.Role, r))], "Bearer"));
            }
            else if (!HttpMethods.IsGet(ctx.Request.Method) && ctx.Request.Path.StartsWithSegments("/api")
                && ctx.Request.Path != "/api/auth/login")
            {
                ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            await next(ctx);
        });

        // A key seen before gets the first 2xx reply again, and the write is not applied twice.
        app.Use(async (ctx, next) =>
        {
            if (ctx.Request.Headers["Idempotency-Key"].ToString() is not { Length: > 0 } key)
            {
                await next(ctx);
                return;
            }

            if (state.Replies.TryGetValue(key, out var seen))
            {
                ctx.Response.StatusCode = seen.Status;
                ctx.Response.ContentType = seen.ContentType;
                await ctx.Response.Body.WriteAsync(seen.Body);
                return;
            }

            var body = ctx.Response.Body;
            using var buffer = new MemoryStream();
            ctx.Response.Body = buffer;
            try
            {
                await next(ctx);
            }
            finally
            {
                ctx.Response.Body = body;
            }

            if (ctx.Response.StatusCode is >= 200 and < 300)
            {
                state.Replies[key] = new(ctx.Response.StatusCode, ctx.Response.ContentType, buffer.ToArray());
            }

            buffer.Position = 0;
            await buffer.CopyToAsync(body);
        });
    }
}

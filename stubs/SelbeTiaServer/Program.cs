// Stand-in for the SelbeTia server, which can't be had here: it answers only the collector's six
// calls (token, command-token, policy, and creating, filling and finalizing a submission batch),
// with one submitter and one command token from appsettings.json, and keeps batches in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using SelbeTia.Contracts;

namespace SelbeTia.Stubs;

public static class SelbeTiaServer
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// Builds the stand-in from command-line arguments (e.g. --urls, --Policy:MinimumAcceptedVersion=9.0).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var app = builder.Build();
        var configuration = app.Configuration;
        var submitterKey = configuration["Submitter:Key"]!;
        var policy = configuration.GetSection("Policy").Get<CollectorPolicyDto>()!;
        var bearerTokens = new ConcurrentDictionary<string, string>();
        var batches = new ConcurrentDictionary<Guid, StoredBatch>();

        IResult IssueToken(string? key, string protocolVersion)
        {
            if (protocolVersion != CollectorProtocolDefaults.Version)
            {
                return Results.BadRequest();
            }

            if (key != submitterKey)
            {
                return Results.Unauthorized();
            }

            var accessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            bearerTokens[accessToken] = key;
            return Results.Ok(new TokenResponse(accessToken, DateTimeOffset.UtcNow.AddHours(1), "Bearer", key, configuration["Submitter:DisplayName"]!));
        }

        // The submitter that the request's bearer token was issued to, or null.
        string? Submitter(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.Ordinal) && bearerTokens.TryGetValue(header["Bearer ".Length..], out var key) ? key : null;
        }

        // The batch, when the request's submitter owns it; otherwise the result to answer with.
        (StoredBatch? Batch, IResult? Refusal) FindBatch(HttpRequest request, Guid batchId)
        {
            var submitter = Submitter(request);
            if (submitter is null)
            {
                return (null, Results.Unauthorized());
            }

            return batches.TryGetValue(batchId, out var batch) && batch.SubmitterKey == submitter
                ? (batch, null)
                : (null, Results.NotFound());
        }

        app.MapPost("/api/collector/token", (TokenExchangeRequest request) =>
            IssueToken(request.SubmitterKey == submitterKey && request.Secret == configuration["Submitter:Secret"] ? request.SubmitterKey : null, request.ProtocolVersion));

        app.MapPost("/api/collector/command-token", (CollectorCommandTokenExchangeRequest request) =>
            IssueToken(request.CommandToken == configuration["CommandToken:Token"] ? configuration["CommandToken:SubmitterKey"] : null, request.ProtocolVersion));

        app.MapGet("/api/collector/policy", () => policy);

        app.MapPost("/api/submissions", (CreateSubmissionBatchRequest request, HttpRequest http) =>
        {
            var submitter = Submitter(http);
            if (submitter is null)
            {
                return Results.Unauthorized();
            }

            if (request.ProtocolVersion != CollectorProtocolDefaults.Version)
            {
                return Results.BadRequest();
            }

            var batch = new SubmissionBatchDto(
                Guid.NewGuid(), request.ClientBatchKey, configuration["Submitter:DisplayName"]!, "Open", false, request.ProtocolVersion,
                request.CollectorVersion, request.CollectorPackageSha256, request.CollectorChannel, DateTimeOffset.UtcNow, null);
            batches[batch.Id] = new StoredBatch(batch, submitter, []);
            return Results.Ok(batch);
        });

        app.MapPost("/api/submissions/{batchId:guid}/data-points", (Guid batchId, AppendSubmissionDataPointsRequest request, HttpRequest http) =>
        {
            var (batch, refusal) = FindBatch(http, batchId);
            if (batch is null)
            {
                return refusal!;
            }

            lock (batch.DataPoints)
            {
                batch.DataPoints.AddRange(request.DataPoints);
            }

            return Results.NoContent();
        });

        app.MapPost("/api/submissions/{batchId:guid}/finalize", (Guid batchId, HttpRequest http) =>
        {
            var (batch, refusal) = FindBatch(http, batchId);
            if (batch is null)
            {
                return refusal!;
            }

            int count;
            lock (batch.DataPoints)
            {
                count = batch.DataPoints.Count;
            }

            app.Logger.LogInformation("Finalized batch {BatchId} from {SubmitterKey} with {Count} data points", batchId, batch.SubmitterKey, count);
            return Results.Ok(new SubmissionStatusDto(batchId, "Finalized", "Pending", count, batch.Batch.CreatedAtUtc, DateTimeOffset.UtcNow));
        });

        return app;
    }

    private sealed record StoredBatch(SubmissionBatchDto Batch, string SubmitterKey, List<ObservedDataPointDto> DataPoints);
}

/*
 * Saves the collector state document as indented JSON at a given path and loads it back. A
 * missing, null or unreadable file loads as an empty state, so every game is then treated as
 * having no prior submission. Cancellation still propagates. Saving creates the folder if needed
 * and overwrites the file.
 */
using System.Text.Json;

namespace SelbeTia.Collector.Core;

public sealed class CollectorStateStore
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    public CollectorStateStore(string stateFilePath)
    {
        StateFilePath = stateFilePath;
    }

    public string StateFilePath { get; }

    public async Task<CollectorStateDocument> LoadAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(StateFilePath))
        {
            return new CollectorStateDocument(Array.Empty<CollectorGameState>());
        }

        // Corrupt or unreadable JSON yields an empty state, while OperationCanceledException is
        // excluded so that cancelling still stops the load.
        try
        {
            await using var stream = File.OpenRead(StateFilePath);
            var document = await JsonSerializer.DeserializeAsync<CollectorStateDocument>(
                stream,
                JsonOptions,
                cancellationToken);

            return document ?? new CollectorStateDocument(Array.Empty<CollectorGameState>());
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return new CollectorStateDocument(Array.Empty<CollectorGameState>());
        }
    }

    public async Task SaveAsync(CollectorStateDocument document, CancellationToken cancellationToken)
    {
        var directoryPath = Path.GetDirectoryName(StateFilePath);
        if (!string.IsNullOrWhiteSpace(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        // File.Create truncates any existing file before the new JSON is written.
        await using var stream = File.Create(StateFilePath);
        await JsonSerializer.SerializeAsync(stream, document, JsonOptions, cancellationToken);
    }

    public static string GetDefaultPath(IKnownFolderResolver knownFolderResolver)
    {
        // The resolver's path is preferred, and the environment's LocalApplicationData folder is
        // used when it returns null.
        var localAppData = knownFolderResolver.GetPath(KnownFolderKind.LocalAppData) ??
                           Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(localAppData, "SelbeTia", "Collector", "state", "collector-state.json");
    }
}

/*
 * Reads and writes AppSettings as indented camelCase JSON in settings.json under a settings
 * folder, by default Mp3Reviewer inside the user's application data folder. Load falls back to
 * defaults rather than failing, and both load and save pass the settings through Normalize so
 * stored values stay in range.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mp3Reviewer.Models;

namespace Mp3Reviewer.Services;

public class SettingsService
{
    /// <summary>
    /// Enums are written as camelCase names, but integer values are also accepted when reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters =
        {
            new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true)
        }
    };

    public string SettingsDirectory { get; }
    public string SettingsFilePath { get; }

    public SettingsService()
        : this(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Mp3Reviewer"))
    {
    }

    public SettingsService(string settingsDirectory)
    {
        SettingsDirectory = settingsDirectory;
        SettingsFilePath = Path.Combine(SettingsDirectory, "settings.json");
    }

    /// <summary>
    /// A missing or blank file, a JSON null, malformed JSON or an I/O error all yield defaults;
    /// other exceptions, such as UnauthorizedAccessException, propagate.
    /// </summary>
    public AppSettings Load()
    {
        try
        {
            if (!File.Exists(SettingsFilePath))
            {
                return AppSettings.CreateDefaults();
            }

            var json = File.ReadAllText(SettingsFilePath);
            if (string.IsNullOrWhiteSpace(json))
            {
                return AppSettings.CreateDefaults();
            }

            var result = JsonSerializer.Deserialize<AppSettings>(json, JsonOptions);
            if (result == null)
            {
                return AppSettings.CreateDefaults();
            }

            Normalize(result);
            return result;
        }
        catch (JsonException)
        {
            return AppSettings.CreateDefaults();
        }
        catch (IOException)
        {
            return AppSettings.CreateDefaults();
        }
    }

    public void Save(AppSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // Normalizes the caller's object in place, so its values change before it is written.
        Normalize(settings);
        Directory.CreateDirectory(SettingsDirectory);

        var json = JsonSerializer.Serialize(settings, JsonOptions);
        File.WriteAllText(SettingsFilePath, json);
    }

    public static void Normalize(AppSettings settings)
    {
        // Example: a seek interval of 0 becomes 1 and 300 becomes 120; a volume of 1.5 becomes 1.
        settings.SeekIntervalSeconds = Math.Clamp(settings.SeekIntervalSeconds, 1, 120);
        settings.DefaultVolume = Math.Clamp(settings.DefaultVolume, 0f, 1f);
        settings.Shortcuts ??= KeyboardShortcuts.CreateDefaults();
        settings.ReviewDirectory = settings.ReviewDirectory?.Trim() ?? string.Empty;
        settings.KeepDirectory = settings.KeepDirectory?.Trim() ?? string.Empty;
        settings.RejectDirectory = settings.RejectDirectory?.Trim() ?? string.Empty;
    }
}

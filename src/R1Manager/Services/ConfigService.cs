/*
 * Loads and saves AppConfig as JSON in appconfig.json, a path relative to the working directory.
 */
using R1Manager.Models;
using System.IO;
using System.Text.Json;

namespace R1Manager.Services
{
    public static class ConfigService
    {
        private static readonly string ConfigPath = "appconfig.json";

        public static AppConfig Load()
        {
            if (File.Exists(ConfigPath))
            {
                var json = File.ReadAllText(ConfigPath);
                // A missing file or a JSON null gives default settings; malformed JSON throws.
                return JsonSerializer.Deserialize<AppConfig>(json) ?? new AppConfig();
            }
            return new AppConfig();
        }

        public static void Save(AppConfig config)
        {
            // Overwrites the whole file with indented JSON.
            var json = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(ConfigPath, json);
        }
    }
}

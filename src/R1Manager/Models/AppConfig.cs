/*
 * Holds application settings with defaults: input unit, language, window size and position, plus
 * an observable list of per-device entries, each with an optional serial number and name and an
 * order that starts at -1.
 */
using System.Collections.ObjectModel;

namespace R1Manager.Models;

public class AppConfig
{
    public string InputUnit { get; set; } = "m";

    public string Language { get; set; } = "en-UK";
    public double WindowWidth { get; set; } = 800;
    public double WindowHeight { get; set; } = 600;
    public double WindowPositionX { get; set; } = 100;
    public double WindowPositionY { get; set; } = 100;
    public ObservableCollection<VindaConfig> Vindas { get; set; } = new ObservableCollection<VindaConfig>();
}

public class VindaConfig
{
    public string? SerialNumber { get; set; }
    public string? Name { get; set; }
    public int Order { get; set; } = -1;
    
}

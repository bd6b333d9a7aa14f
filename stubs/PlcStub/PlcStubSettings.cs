// Settings of the PLC stand-in (a plain stand-in for the controller, not a controller).
namespace PlcStub;

/// <summary>
/// What a controller would hold in its firmware and configuration; each one can be set from the
/// command line as --Name value (case does not matter).
/// </summary>
public sealed class PlcStubSettings
{
    public int Port { get; set; }
    public string ScanAddress { get; set; } = "127.255.255.255";
    /// <summary>0: no scan listener.</summary>
    public int ScanPort { get; set; } = 10102;
    public string User { get; set; } = "admin";
    public string Password { get; set; } = "admin";
    public string TargetID { get; set; } = "PLC-STUB";
    public string TargetVersion { get; set; } = "1.0";
    public string Modification { get; set; } = "x86";
    public string Hostname { get; set; } = "plc-stub";
    public string Model { get; set; } = "StubPLC";
    public string FirmwareVersion { get; set; } = "1.0.0";
    public string DeviceID { get; set; } = "device-0001";
    public string SerialNumber { get; set; } = "SN0001";
    public string ProjectName { get; set; } = "DemoProject";
    public string ProjectID { get; set; } = "demo-project";
    public string ProjectRevision { get; set; } = "1";
    public string ProjectExtraInformation { get; set; } = "stand-in project";
    /// <summary>Seconds a session may stay idle.</summary>
    public int SessionTimeout { get; set; } = 10;
    public int MaxFileSize { get; set; } = 1024 * 1024;

    public static PlcStubSettings FromArgs(string[] args)
    {
        var settings = new PlcStubSettings();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            var property = typeof(PlcStubSettings).GetProperty(args[i].TrimStart('-'),
                System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                ?? throw new ArgumentException($"Unknown setting {args[i]}");
            property.SetValue(settings, Convert.ChangeType(args[i + 1], property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
        }
        return settings;
    }
}

/// <summary>
/// Build kinds and a version number readable as parts, integer, float and strings.
/// </summary>
public enum BuildType
{
    Standard,
    Steam,
    AppStore,
    GoGGalaxy,
}

public interface IVersionNumber
{
    uint majorVersionNumber { get; }
    uint minorVersionNumber { get; }
    BuildType buildType { get; }
    long versionNumberInt { get; }
    float versionNumberFloat { get; }
    string versionNumberString { get; }
    string versionWithTimeStamp { get; }
}

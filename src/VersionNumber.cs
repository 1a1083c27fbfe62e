using UnityEngine;

/// <summary>
/// Version of this build, set in the inspector as a major and minor number; a standard build. The
/// time stamp is when the game's code was built.
/// </summary>
public class VersionNumber : MonoBehaviour, IVersionNumber
{
	public uint major = 1;
	public uint minor = 0;

	public uint majorVersionNumber { get { return major; } }
	public uint minorVersionNumber { get { return minor; } }
	public BuildType buildType { get { return BuildType.Standard; } }

	/// <summary>
	/// Major and minor as one number that orders versions, e.g. 1.2 gives 1002.
	/// </summary>
	public long versionNumberInt { get { return major * kMinorVersionsPerMajor + minor; } }

	/// <summary>
	/// Major and minor as a decimal, e.g. 1.2 gives 1.2 and 1.12 gives 1.12.
	/// </summary>
	public float versionNumberFloat { get { return float.Parse(versionNumberString, System.Globalization.CultureInfo.InvariantCulture); } }

	public string versionNumberString { get { return major + "." + minor; } }

	public string versionWithTimeStamp
	{
		get
		{
			var buildTime = System.IO.File.GetLastWriteTimeUtc(typeof(VersionNumber).Assembly.Location);
			return versionNumberString + " (" + buildTime.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + ")";
		}
	}

	const long kMinorVersionsPerMajor = 1000;
}

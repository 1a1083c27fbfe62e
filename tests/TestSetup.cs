using System.IO;
using NUnit.Framework;
using UnityEngine;

/// <summary>
/// Runs once for the whole test run: a temporary data folder, and the scenes the start and the
/// tests build.
/// </summary>
[SetUpFixture]
public class TestSetup
{
	string _dataPath;

	[OneTimeSetUp]
	public void SetUp()
	{
		_dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
		Directory.CreateDirectory(_dataPath);
		Application.SetPersistentDataPath(_dataPath);
		Scenes.RegisterAll();
		TestScenes.RegisterAll();
	}

	[OneTimeTearDown]
	public void TearDown()
	{
		Directory.Delete(_dataPath, true);
	}
}

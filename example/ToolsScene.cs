// The tools every scene holds: the PropertyServer (src/Assets/Scripts/Utility/PropertyServer.cs), which serves
// the running scene over HTTP, with its view, the template page shipped with the game's code
// (src/Assets/Resources/PropertyServerTemplate.html, embedded in this program). It is not kept across scene loads
// (no DontDestroyOnLoad), so each scene's build calls Tools() before Done().
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityHost;

public static partial class Scenes
{
	// The port the scenes' server listens on: PropertyServer's own in the start program; 0 (no server) under a test host,
	// where a test that wants one gives its port (test runs and the start program would fight over one port).
	public static int ToolsPort = Assembly.GetEntryAssembly() == typeof(Scenes).Assembly ? 10800 : 0;
	/// <summary>
	/// Read once from the embedded resource and reused by every scene build.
	/// </summary>
	static TextAsset serverTemplate;

	static void Tools()
	{
		// A port of 0 or less means this scene gets no server.
		if (ToolsPort <= 0)
			return;
		if (serverTemplate == null)
			using (StreamReader reader = new StreamReader(typeof(Scenes).Assembly.GetManifestResourceStream("PropertyServerTemplate.html")))
				serverTemplate = Assets.Text("PropertyServerTemplate", reader.ReadToEnd());
		PropertyServer server = Root("PropertyServer", Vector3.zero).AddComponent<PropertyServer>();
		server.port = ToolsPort;
		server.template = serverTemplate;
	}
}

// The tools: the property server of the start program's scenes, answering over HTTP on a port given to the test
// (frames run while a request waits, as the server answers in Update), and the prefab pool (no caller in the game).
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityHost;
using Xunit;

/// <summary>
/// The "Engine" collection has parallel runs turned off, so the server's frames and the host are
/// used by one test at a time.
/// </summary>
[Collection("Engine")]
public class ToolsTests
{
	/// <summary>
	/// One client is shared by every request of the class.
	/// </summary>
	static readonly HttpClient client = new HttpClient();

	static int FreePort()
	{
		// Port 0 lets the operating system pick a free loopback port; the listener is stopped at
		// once so the server can bind it.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	static string Send(HttpMethod method, string url, string body = null)
	{
		HttpRequestMessage request = new HttpRequestMessage(method, url);
		if (body != null)
			request.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
		Task<HttpResponseMessage> answer = client.SendAsync(request);
		// Alternates a 5 ms wait with one frame, up to 1000 times, so that the server's Update
		// gets to answer.
		for (int i = 0; i < 1000 && !answer.Wait(5); i++)
			Host.Step(1);
		// Every request must come back with 200 OK.
		Assert.Equal(HttpStatusCode.OK, answer.Result.StatusCode);
		return answer.Result.Content.ReadAsStringAsync().Result;
	}

	[Fact]
	public void PropertyServerListsInspectsAndChangesFields()
	{
		// The port is swapped in before the level loads so the scene's server listens on it; the
		// finally block restores it and resets the host.
		int saved = Scenes.ToolsPort;
		Scenes.ToolsPort = FreePort();
		try
		{
			Engine.Load("Level_1_1", 10);
			PlayerController pc = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
			InterfaceHandler hud = pc.GetComponent<InterfaceHandler>();
			string url = "http://localhost:" + Scenes.ToolsPort;
			// The transform's instance id is the objId the server uses in its tree and in its
			// Inspect URLs.
			int id = pc.transform.GetInstanceID();

			string page = Send(HttpMethod.Get, url + "/");
			Assert.Contains("function submitChanges", page);
			Assert.Contains("treeObjClick(" + id + ")\">Player<", page);
			Assert.Contains(">Main Camera<", page);

			string fields = Send(HttpMethod.Get, url + "/Inspect?objId=" + id);
			Assert.Contains("name=\"" + id + ".PlayerController\"", fields);
			Assert.Contains("name=\"HitPoints\" value=\"" + pc.HitPoints + "\"", fields);

			// A POST with a component name writes the form fields into that component and answers
			// with the updated form.
			Assert.Contains("name=\"HitPoints\" value=\"3\"", Send(HttpMethod.Post, url + "/Inspect?objId=" + id + "&component=PlayerController", "HitPoints=3"));
			Send(HttpMethod.Post, url + "/Inspect?objId=" + id + "&component=InterfaceHandler", "Visible=false");
			Assert.Equal(3, pc.HitPoints);
			Assert.False(hud.Visible);
			Assert.Contains("name=\"HitPoints\" value=\"3\"", Send(HttpMethod.Get, url + "/Inspect?objId=" + id));

			// a value that doesn't convert changes nothing, and the server goes on answering
			int logged = Host.Log.Count;
			// Neither value converts, so HitPoints stays 3 and no exception is logged.
			Assert.Contains("name=\"HitPoints\" value=\"3\"", Send(HttpMethod.Post, url + "/Inspect?objId=" + id + "&component=PlayerController", "HitPoints=three&Phase=Nowhere"));
			Assert.DoesNotContain(Host.Log.Skip(logged), l => l.StartsWith("exception"));
			Assert.Contains(">Main Camera<", Send(HttpMethod.Get, url + "/"));
		}
		finally
		{
			Scenes.ToolsPort = saved;
			Host.Reset();
		}
	}

	[Fact]
	public void PrefabPoolHandsOutAndTakesBack()
	{
		Engine.Load(null, 0);
		GameObject prefab = (GameObject)Resources.Load("Prefabs/Traps/Bullet");
		// A pool of the bullet prefab, created with a count of 2.
		PrefabPool pool = new PrefabPool(prefab, 2);
		GameObject a = pool.GetFromPool(), b = pool.GetFromPool();
		Assert.NotSame(a, b);
		Assert.True(a.activeSelf && b.activeSelf);
		// Two gets give two distinct, active instances.
		Assert.Equal(2, Object.FindObjectsOfType(typeof(Bullet)).Length);

		a.transform.parent = new GameObject("Holder").transform;
		// A put-back object is deactivated, and the next get hands the same one out again, active
		// and with no parent.
		pool.PutBack(a);
		Assert.False(a.activeSelf);
		Assert.Same(a, pool.GetFromPool());
		Assert.True(a.activeSelf && a.transform.parent == null);
	}
}

/*
 * Runs VaultProvider and VaultConnection against a VaultServer started in-process on a free
 * loopback port, serving a store of plain files. CheckIn adds one version of a file to the store
 * and one tab-separated line to its index.txt, and the transaction id groups check-ins into one
 * change. Each test starts the server, works through the client API, then stops the server and
 * calls Remove. Remove deletes the store together with the tree cache the client keeps under the
 * user's local application data, named by the store's id.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DalteNex.Util;
using DalteNex.VersionControl;
using DalteNex.VersionControl.Vault31;
using Xunit;

namespace DalteNex.Tests.VersionControl
{
	// Shares Provider's static list of providers with VersionControlTests, so not run beside it.
	[Collection("VersionControl")]
	public class ProvidersVaultTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so this runs before every one.
		/// </summary>
		public ProvidersVaultTests()
		{
			TestInstall.SetCurrent(ProductId.DalteNex);
		}

		// One version of one file in the stand-in server's store (stubs/VaultServer/src/VaultStore.cs).
		static void CheckIn(string store, string path, int version, int txid, string author, string date, string comment, params string[] lines)
		{
			// path is relative, for example "src/f.txt", and is used both as the folder under
			// files/ and as the index key.
			string folder = Path.Combine(Path.Combine(store, "files"), path);
			Directory.CreateDirectory(folder);
			File.WriteAllLines(Path.Combine(folder, version.ToString()), lines);
			// The index columns are path, version, txid, author, date and comment. A tab inside
			// any of them would shift the later columns.
			File.AppendAllText(Path.Combine(store, "index.txt"), string.Join("\t", new string[] { path, version.ToString(), txid.ToString(), author, date, comment }) + "\n");
		}

		// Starts the stand-in server on a free localhost port over the store.
		static global::VaultServer.VaultServer StartServer(string store, out int port)
		{
			// The port is found first and then passed on, so a caller that needs the number before
			// the server starts can use the other overload.
			port = FreePort();
			return StartServer(store, port);
		}

		static global::VaultServer.VaultServer StartServer(string store, int port)
		{
			// The server accepts only these credentials. The wrong-password test relies on that.
			global::VaultServer.VaultServer server = new global::VaultServer.VaultServer(port, store, "ann", "secret");
			server.Start();
			return server;
		}

		static int FreePort()
		{
			// Binding port 0 lets the system choose an unused port. The listener is stopped at
			// once so the server can bind the same number.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		// Removes the store and the tree cache the client keeps for its repository.
		static void Remove(string dir, string store)
		{
			string id = Path.Combine(store, "uniqueid.txt");
			// The cache folder is named by the trimmed contents of uniqueid.txt. Without that file
			// the name "-" is used, and the delete below happens only if such a folder exists.
			string cache = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VaultClientOperations"), File.Exists(id) ? File.ReadAllText(id).Trim() : "-");
			if (Directory.Exists(cache))
				Directory.Delete(cache, true);
			// The temporary root goes last, since the id was read from inside it.
			Directory.Delete(dir, true);
		}

		[Fact]
		public void VaultProviderReadsFilesVersionsAndLineChangesFromTheServer()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string store = Path.Combine(dir, "Demo");
			// Transaction 1 holds f.txt version 1 and h.txt; transaction 2 holds f.txt version 2
			// and g.txt.
			CheckIn(store, "src/f.txt", 1, 1, "ann", "2024-01-02T10:00:00Z", "first", "a", "b", "c");
			CheckIn(store, "src/sub/h.txt", 1, 1, "ann", "2024-01-02T10:00:00Z", "first", "h");
			CheckIn(store, "src/f.txt", 2, 2, "bob", "2024-01-03T11:00:00Z", "second", "a", "B", "c", "d");
			CheckIn(store, "src/g.txt", 1, 2, "bob", "2024-01-03T11:00:00Z", "second", "x");

			int port;
			global::VaultServer.VaultServer server = StartServer(store, out port);
			try
			{
				VaultProvider iProvider = new VaultProvider();
				// The repository is named "demo" while the store folder is Demo, so the lookup has
				// to accept the difference in case.
				iProvider.Connection = new VaultConnection("ann", "secret", "localhost:" + port, "demo", false);
				Provider provider = new Provider(iProvider);

				ArrayList paths = new ArrayList();
				IEnumerator en = provider.EnumerateServerPaths("$/src", true, false, true);
				while (en.MoveNext())
					paths.Add(en.Current);
				// Sorting makes the check independent of the order the server returns paths in.
				paths.Sort();
				Assert.Equal(new object[] { "$/src/f.txt", "$/src/g.txt", "$/src/sub/h.txt" }, paths.ToArray());

				ProviderFile file = provider.GetServerFile("$/src/f.txt", null);
				ArrayList versions = new ArrayList();
				foreach (ProviderFileVersion v in file.Versions)
					versions.Add(v.VersionNumber.Name + " " + v.Change.Author + " " + v.Change.Message);
				versions.Sort();
				// Versions are sorted for the same reason. Each pairs its number with the author
				// and comment of its own transaction.
				Assert.Equal(new object[] { "1 ann first", "2 bob second" }, versions.ToArray());

				file.LoadDifferences(null);
				// The head is version 2, so its diffs run against version 1: "a b c" to "a B c d".
				ProviderFileVersion head = file.Versions.GetHead();
				// b -> B changes line 2; d is added as line 4.
				Assert.Equal("2-2/2-2 4--1/4-4", VersionControlTests.Describe(head.Diffs));
			}
			finally
			{
				server.Stop();
				Remove(dir, store);
			}
		}

		// The check tells a refused login (the server's FailNotValidLogin status) from a repository
		// the server doesn't have.
		[Fact]
		public void ValidateConnectionTellsAWrongPasswordFromAnUnknownRepository()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string store = Path.Combine(dir, "Demo");
			CheckIn(store, "f.txt", 1, 1, "ann", "2024-01-02T10:00:00Z", "first", "a");
			int port;
			global::VaultServer.VaultServer server = StartServer(store, out port);
			try
			{
				// The right repository with a wrong password must fail with the login message, not
				// the repository message.
				Exception e = Assert.ThrowsAny<Exception>(() => new VaultConnection("ann", "wrong", "localhost:" + port, "Demo", false).ValidateConnection(null));
				Assert.Contains("Invalid username/password combination", e.Message);
				// Correct credentials with a repository the store does not have must give the
				// missing-repository message.
				e = Assert.ThrowsAny<Exception>(() => new VaultConnection("ann", "secret", "localhost:" + port, "Other", false).ValidateConnection(null));
				Assert.Contains("The specified repository does not exist", e.Message);
			}
			finally
			{
				server.Stop();
				Remove(dir, store);
			}
		}

		// A first use while the server is down fails; once the server is up the same connection logs in.
		[Fact]
		public void ConnectionLogsInOnceTheServerIsUpAfterAFailedFirstUse()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string store = Path.Combine(dir, "Demo");
			CheckIn(store, "f.txt", 1, 1, "ann", "2024-01-02T10:00:00Z", "first", "a");
			// The port is reserved ahead of time so the same connection can point at it before and
			// after the server starts.
			int port = FreePort();
			VaultConnection conn = new VaultConnection("ann", "secret", "localhost:" + port, "Demo", false);
			// Nothing listens yet, so this first use fails.
			Assert.ThrowsAny<Exception>(() => conn.ValidateConnection(null));
			global::VaultServer.VaultServer server = StartServer(store, port);
			try
			{
				// The same connection object must now log in. A failed first use must not leave it
				// unusable.
				conn.ValidateConnection(null);
			}
			finally
			{
				server.Stop();
				Remove(dir, store);
			}
		}
	}
}

/*
 * Tests utilities of the core library. These cover numeric version comparison, placeholder
 * expansion of paths, folder-prefix checks, preferences stored under XDG_CONFIG_HOME, JSON string
 * resources, a stream that can be read again from its start, and the product update check. The
 * update tests run a one-request HTTP server on a loopback thread. They inject the local product
 * detail through the private static field _local_detail and reset it to null afterwards. Tests
 * that change environment variables, culture or static state restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;
using ZenroNex.Core;
using ZenroNex.JSON;

namespace SokoSave.Tests.Core
{
    public class CoreTests
    {
        [Theory]
        [InlineData("0", "319", -1)]
        [InlineData("444", "444", 0)]
        [InlineData("444", "0444", 0)]
        [InlineData("10", "9", 1)]
        [InlineData("1.10", "1.9", 1)]
        [InlineData("1.2", "1.2.1", -1)]
        [InlineData("2.0b", "2.0B", 0)]
        [InlineData(null, "1", -1)]
        public void versions_compare_by_number(string a, string b, int expected)
        {
            // Only the sign is compared, and the swapped call must give the opposite sign. The
            // data shows the rules: "1.10" beats "1.9" segment by segment, leading zeros are
            // ignored, a shorter prefix sorts first, "2.0b" equals "2.0B" here, and null sorts
            // first.
            Assert.Equal(expected, Math.Sign(ListUtil.numeric_compare(a, b, true)));
            Assert.Equal(-expected, Math.Sign(ListUtil.numeric_compare(b, a, true)));
        }

        [Fact]
        public void paths_expand_and_collapse_round_trip()
        {
            string app = Path.Combine(Path.GetTempPath(), "app");
            string user = Path.Combine(app, "user");
            PathExpander x = new PathExpander();
            x.add("app", () => app);
            // sokouser is registered with a trailing separator. Collapsing still yields a single
            // separator before Skins.
            x.add("sokouser", () => user + Path.DirectorySeparatorChar);
            string skins = Path.Combine(user, "Skins");

            // app is a prefix of user's folder, yet the longer sokouser match is expected to win.
            Assert.Equal("%sokouser%" + Path.DirectorySeparatorChar + "Skins", x.collapse(skins));
            Assert.Equal(skins, x.expand(x.collapse(skins)));
            Assert.Equal("%app%", x.collapse(app));
            // Placeholder names are matched without regard to case on expand.
            Assert.Equal(Path.Combine(app, "defs.json"), x.expand("%APP%" + Path.DirectorySeparatorChar + "defs.json"));
            // "apple" starts with the app path but not at a folder boundary, so it stays as it is.
            Assert.Equal(app + "le", x.collapse(app + "le"));
            // An unknown placeholder is left untouched.
            Assert.Equal("%other%/x", x.expand("%other%/x"));
        }

        [Theory]
        [InlineData("/a/b/c.txt", "/a/b", true)]
        [InlineData("/a/b", "/a/b/", true)]
        [InlineData("/a/bc", "/a/b", false)]
        [InlineData("/a", "/a/b", false)]
        public void file_path_prefix_is_a_whole_folder(string path, string prefix, bool expected)
        {
            // A prefix must end at a whole folder, with or without a trailing '/'. So "/a/bc" is
            // not under "/a/b".
            Assert.Equal(expected, new FilePath(path).has_prefix(new FilePath(prefix)));
        }

        [Fact]
        public void preferences_survive_a_restart()
        {
            string home = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid());
            string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Pointing XDG_CONFIG_HOME at a fresh temporary folder keeps these preferences out of
            // the user's real settings. The last assertion expects the user file at
            // home/ZenroNex.Test/user.json.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            try
            {
                Preferences.application_id = "ZenroNex.Test";
                DateTime never = Preferences.user.get_datetime("product.update.last_check");
                // A date that was never stored is expected to lie at least 30 days in the past.
                Assert.True(never.AddDays(30) <= DateTime.UtcNow);
                DateTime now = DateTime.UtcNow;
                // The backslash and quotes test that escaping survives the saved file.
                Preferences.user.set_string("s", "C:\\a \"b\"");
                Preferences.user.set_bool("b", true);
                Preferences.user.set_datetime("d", now);
                Preferences.app.set_string("s", "app");

                // The id is assigned again to stand for a restart. The assertions then expect
                // every value written above to come back.
                Preferences.application_id = "ZenroNex.Test";
                Assert.Equal("C:\\a \"b\"", Preferences.user.get_string("s"));
                Assert.True(Preferences.user.get_bool("b", false));
                // Exact DateTime equality requires the stored value to keep full precision.
                Assert.Equal(now, Preferences.user.get_datetime("d"));
                Assert.Equal("app", Preferences.app.get_string("s", "0"));
                Assert.Null(Preferences.user.get_string("absent"));
                Assert.True(File.Exists(Path.Combine(home, "ZenroNex.Test", "user.json")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
                // Resetting the id keeps later tests from sharing this test's preferences.
                Preferences.application_id = null;
                Directory.Delete(home, true);
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("en-US")]
        [InlineData("fr-CA")]
        public void json_resource_answers_nested_keys(string culture)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            // "" is the invariant culture. All three cultures are expected to answer the same
            // English strings.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try
            {
                ResourceManagerJSON res = new ResourceManagerJSON(typeof(UriDownloader));
                Assert.Equal("connecting", res["state.connecting"]);
                Assert.Null(res["state.missing"]);
                Assert.Equal("downloading", UriDownloader.describe(UriDownloader.State.DOWNLOADING));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }
        }

        [Fact]
        public void rewind_reads_again_from_the_start_and_detects_zip()
        {
            byte[] zip = Encoding.ASCII.GetBytes("PK\u0003\u0004" + new string('x', 5000));
            // A source that cannot seek, as a zip member's stream.
            RewindStream s = new RewindStream(new UnseekableStream(zip));
            // is_zip and the line read both consume from the unseekable source. After rewind, the
            // whole content must still be readable from byte 0.
            Assert.True(ZenroNex.Core.Zip.Util.is_zip(s));
            Assert.Equal('x', new Input(s).get_line()[10]);
            s.rewind();
            // ReadBytes(10000) stops at the end of the stream, so it returns all 5004 bytes.
            Assert.Equal(zip, new BinaryReader(s).ReadBytes(10000));

            // Text that only contains "PK", or a stream too short for the four-byte signature, is
            // not a zip.
            Assert.False(ZenroNex.Core.Zip.Util.is_zip(new MemoryStream(Encoding.ASCII.GetBytes("Title: PK"))));
            Assert.False(ZenroNex.Core.Zip.Util.is_zip(new MemoryStream(Encoding.ASCII.GetBytes("PK"))));
        }

        class UnseekableStream : MemoryStream
        {
            public UnseekableStream(byte[] b) : base(b) { }
            public override bool CanSeek { get { return false; } }
            public override int Read(byte[] buffer, int offset, int count)
            {
                // Capping each read at 100 bytes forces readers to loop over short reads instead
                // of expecting one full buffer.
                return base.Read(buffer, offset, Math.Min(count, 100));
            }
        }

        [Theory]
        [InlineData("401", "401")]
        [InlineData("400", null)]
        [InlineData("39", null)]
        public void update_check_returns_only_a_newer_product(string remote, string expected)
        {
            // Port 0 lets the system choose a free port.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Thread t = new Thread(() => serve(server, "{\"name\": \"Game\", \"version\": \"" + remote + "\"}"));
            t.Start();
            List<UriDownloader.State> states = new List<UriDownloader.State>();
            try
            {
                ProductUpdate u = with_manifest(((IPEndPoint)server.LocalEndpoint).Port);
                u.progress += (sender, e) => states.Add(e.state);
                ProductDetail newer = u.check();
                Assert.Equal(expected, newer == null ? null : newer[ProductDetail.VERSION]);
                // A successful check reports the three progress states in this order.
                Assert.Equal(new[] { UriDownloader.State.CONNECTING, UriDownloader.State.DOWNLOADING, UriDownloader.State.DONE }, states.ToArray());
            }
            finally
            {
                // The server thread serves exactly one connection, so Join waits for it before the
                // listener stops.
                t.Join();
                server.Stop();
                local_detail.SetValue(null, null);
            }
        }

        [Fact]
        public void update_check_failure_is_described()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // Stopping the listener leaves a port with nothing behind it, so the connection is
            // refused.
            int port = ((IPEndPoint)server.LocalEndpoint).Port;
            server.Stop();
            try
            {
                Exception e = Assert.ThrowsAny<Exception>(() => with_manifest(port).check());
                // describe is expected to turn the connection failure into the error.connect
                // resource text.
                Assert.Equal(new ResourceManagerJSON(typeof(UriDownloader))["error.connect"], UriDownloader.describe(e));
            }
            finally
            {
                local_detail.SetValue(null, null);
            }
        }

        /// <summary>
        /// The product's local detail is a private static field, reached here by reflection so that
        /// a test manifest can be injected.
        /// </summary>
        static readonly FieldInfo local_detail = typeof(Product).GetField("_local_detail", BindingFlags.NonPublic | BindingFlags.Static);

        static ProductUpdate with_manifest(int port)
        {
            // The local product is version 400, and its manifest URL points at the loopback port.
            JSON_Object o = (JSON_Object)new JSON_Parser("{\"version\": \"400\", \"manifest\": \"http://127.0.0.1:" + port + "/manifest.json\"}").parse();
            local_detail.SetValue(null, new ProductDetail(o));
            return new ProductUpdate();
        }

        static void serve(TcpListener server, string body)
        {
            using (TcpClient c = server.AcceptTcpClient())
            using (NetworkStream n = c.GetStream())
            {
                StreamReader r = new StreamReader(n, Encoding.ASCII);
                // ReadLine returns "" at the blank line that ends the request headers, and null if
                // the client closes first. The request body is not read.
                while (!String.IsNullOrEmpty(r.ReadLine())) { }
                byte[] b = Encoding.UTF8.GetBytes(body);
                // An HTTP/1.0 reply with Content-Length, after which the connection is closed.
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + b.Length + "\r\n\r\n");
                n.Write(head, 0, head.Length);
                n.Write(b, 0, b.Length);
            }
        }
    }
}

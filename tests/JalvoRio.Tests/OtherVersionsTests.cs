using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using JalvoRio.PowerPointAdaptee;
using Xunit;

namespace JalvoRio.Tests
{
    /// <summary>The rules of the classes from other versions.</summary>
    public class OtherVersionsTests
    {
        [Fact]
        public void NodeTagsSortByGroupThenSequenceThenIdAndKeepTheirImageKeys()
        {
            // Ids 9 and 3 tie on group and sequence, so id decides and 3 comes before 9. Sequence
            // 0.5 puts 7 first in group 1, and group 2 comes last.
            var tags = new List<NodeTag>
            {
                new NodeTag { id = 5, groupId = 2, sequence = 1 },
                new NodeTag { id = 9, groupId = 1, sequence = 2 },
                new NodeTag { id = 3, groupId = 1, sequence = 2 },
                new NodeTag { id = 7, groupId = 1, sequence = 0.5f }
            };
            tags.Sort(new ByGroupAndSequence());
            Assert.Equal(new[] { 7, 3, 9, 5 }, tags.ConvertAll(t => t.id));

            Assert.Equal("folder", NodeTag.Type.Group.ImageKey());
            Assert.Equal("ftp", NodeTag.Type.FreeTextPoll.ImageKey());
            Assert.Equal("mcp", NodeTag.Type.MultipleChoicePoll.ImageKey());
            Assert.Equal("discourse", NodeTag.Type.Discourse.ImageKey());
            Assert.Equal("clickable_image", NodeTag.Type.ClickableImage.ImageKey());
            Assert.Equal("transparent", NodeTag.Type.SomeOtherPoll.ImageKey());
        }

        [Fact]
        public void ApiTaskKeepsTheSessionCookieAndSendsFailuresToTheirHandlers()
        {
            int port = HostSession.FreePort();
            var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // A background thread, so it does not keep the process alive. GetContext throws once
            // the listener is stopped, which ends the loop.
            new Thread(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context;
                    try { context = server.GetContext(); } catch (Exception) { return; }
                    string path = context.Request.Url.AbsolutePath;
                    // /denied gets 401, /broken gets 500 and any other path 200. Every response
                    // has the same JSON body.
                    context.Response.StatusCode = path == "/denied" ? 401 : path == "/broken" ? 500 : 200;
                    if (path == "/ok")
                    {
                        context.Response.AddHeader("Set-Cookie", "_jalvorio_session=abc123; path=/");
                    }
                    byte[] body = Encoding.UTF8.GetBytes("{\"polls\":1}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();

            var settings = JalvoRio.PowerPointAdaptee.Properties.Settings.Default;
            try
            {
                string outcome = null;
                // AutoResetEvent clears after each wait, so each request is awaited before the
                // next one starts.
                var done = new AutoResetEvent(false);
                Action<string> request = path => new ApiTask($"http://127.0.0.1:{port}{path}")
                {
                    parameters = new NameValueCollection(),
                    success = o => { outcome = "success " + o; done.Set(); },
                    forbidden = e => { outcome = "forbidden"; done.Set(); },
                    fail = (e, report) => { outcome = "fail"; done.Set(); }
                }.Perform();

                request("/ok");
                Assert.True(done.WaitOne(10000));
                Assert.StartsWith("success", outcome);
                // The cookie from /ok is kept in the shared Settings.Default, which is why finally
                // clears it.
                Assert.Equal("abc123", settings.cookie_value);

                request("/denied");
                Assert.True(done.WaitOne(10000));
                // 401 goes to the forbidden handler and not to fail.
                Assert.Equal("forbidden", outcome);

                request("/broken");
                Assert.True(done.WaitOne(10000));
                Assert.Equal("fail", outcome);
            }
            finally
            {
                server.Stop();
                settings.cookie_value = "";
                // Saving persists the cleared cookie so that later runs start without one.
                settings.Save();
            }
        }
    }
}

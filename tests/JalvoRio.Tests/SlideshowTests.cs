using System.Diagnostics;
using Xunit;

namespace JalvoRio.Tests
{
    public class SlideshowTests
    {
        private const string A = "https://presenter.jalvorio.com/activities/a";
        private const string C = "https://presenter.jalvorio.com/activities/c";

        [Fact]
        public void TheBrowserFollowsTheShowAndAnswersFromTheDeck()
        {
            // Slide A's URL sits inside other text; slide B has none.
            string deck = HostSession.Deck("show", new[] { "A", "B", "C" }, new[] { "Vote: " + A, "no activity", C });
            using (var host = new HostSession())
            {
                host.Send("open " + deck);
                host.WaitFor("Opened");
                host.Browser("isPresenting");
                host.WaitFor(@"""isPresenting"",""data"":""false""");
                host.Send("show");
                var start = host.WaitFor(@"received \{""action"":""presentationStart"",""data"":""(.*)"",""requester").Groups[1].Value;
                // Every slide is sent, indexed from zero. A slide without an activity has null
                // bounds, title and url.
                Assert.Matches(@"slideIndex\\"":0.*activities/a\\"".*slideIndex\\"":1,\\""bounds\\"":null,\\""title\\"":null,\\""url\\"":null.*slideIndex\\"":2.*activities/c.*slideshowHWnd\\"":\\""8192", start);
                // The browser is told which slide is shown, starting with the first.
                host.WaitFor(@"""showPoll"",""data"":""\{\\""slideIndex\\"":0,.*activities/a");
                host.Send("next");
                host.WaitFor(@"""showPoll"",""data"":""\{\\""slideIndex\\"":1,");

                // The browser can move the show as well as follow it.
                host.Browser("nextSlide");
                host.WaitFor(@"""showPoll"",""data"":""\{\\""slideIndex\\"":2,.*activities/c");
                foreach (string query in new[] { "isPresenting", "currentSlide", "totalSlides", "masterSlideWidth", "masterSlideHeight", "isInsertable", "title", "notes", "pollUrl", "allActivityUrls", "fileName", "bogus" })
                {
                    host.Browser(query);
                }
                // Queries are answered in order, so once the unknown action's error appears every
                // earlier answer is in the output.
                host.WaitFor(@"""action"":""bogus"",""data"":"""",""requester"":""browser"",""error"":""action \(bogus\) not recognized");
                string answers = host.Output;
                Assert.Contains(@"""isPresenting"",""data"":""true""", answers);
                // Zero-based, like slideIndex: the show moved from 0 to 2.
                Assert.Contains(@"""currentSlide"",""data"":""2""", answers);
                Assert.Contains(@"""totalSlides"",""data"":""3""", answers);
                Assert.Contains(@"""masterSlideWidth"",""data"":""960""", answers);
                Assert.Contains(@"""masterSlideHeight"",""data"":""540""", answers);
                Assert.Contains(@"""isInsertable"",""data"":""true""", answers);
                Assert.Contains(@"""title"",""data"":""C""", answers);
                Assert.Contains(@"""notes"",""data"":""" + C + @"""", answers);
                Assert.Contains(@"""pollUrl"",""data"":""" + C + @"""", answers);
                // Only slides with an activity, in slide order; B is skipped.
                Assert.Contains(@"""allActivityUrls"",""data"":""{\""activityUrls\"":[\""" + A + @"\"",\""" + C + @"\""]}""", answers);
                Assert.Contains(@"""fileName"",""data"":""show.pptx""", answers);

                // A browser restarted during the show is given the slides again.
                foreach (var browser in Process.GetProcessesByName("bririria_browsers"))
                {
                    browser.Kill();
                }
                // Killing the browser makes the plugin send the slides again.
                host.WaitFor(@"received \{""action"":""presentationStart""", 2);

                host.Browser("prevSlide");
                host.WaitFor(@"""showPoll"",""data"":""\{\\""slideIndex\\"":1,", 2);
                host.Browser("presentationEnd");
                host.WaitFor(@"received \{""action"":""presentationEnd""");
                host.Browser("isPresenting");
                host.WaitFor(@"""isPresenting"",""data"":""false""", 2);
            }
        }
    }
}

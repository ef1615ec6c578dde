using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace JalvoRio.Tests
{
    /// <summary>The plugin's work on the deck, run from the start command.</summary>
    public class PresentationTests
    {
        private const string Activity = "https://presenter.jalvorio.com/activities/a1";
        /// <summary>
        /// A 64 x 36 orange PNG sent as base64 by every insert and update in this class; the 64 x
        /// 36 in the expected listings comes from here.
        /// </summary>
        private static readonly string picture = Convert.ToBase64String(HostSession.Png(64, 36, g => g.Clear(Color.Orange)));

        /// <summary>
        /// The message is the action name, a space, then JSON with one-element arrays. Doubled
        /// braces are literal braces in the interpolated string.
        /// </summary>
        private static string insert(string action, string title, string url) =>
            $@"{action} {{""titles"":[""{title}""],""urls"":[""{url}""],""encodedImageBytes"":[""{picture}""]}}";

        [Fact]
        public void InsertedSlidesCarryTheirPictureAndActivityUrl()
        {
            string deck = HostSession.Deck("insert", new[] { "First", "Last" });
            using (var host = new HostSession())
            {
                host.Send("open " + deck);
                // Each insert lands right after slide 1, so later inserts push earlier ones down:
                // Poll, then Results, then Page gives First, Page, Results, Poll, Last.
                host.Send("select 1");
                host.WaitFor("Opened");
                host.Browser(insert("insertImageSlidesByBytes", "Poll", Activity));
                host.Browser(insert("insertScreenshotSlidesByBytes", "Results", Activity));
                host.Browser(@"insertSlideWidget {""title"":""Page"",""url"":""https://example.org/page""}");
                // Only the last action is awaited, so this assumes browser actions are handled in
                // the order sent.
                host.WaitFor(@"received \{""action"":""insertSlideWidget""");
                host.Send("slides");
                var slides = host.WaitFor(@"1\. First[\s\S]*5\. Last").Value;
                Assert.Matches(@"2\. Page\s+notes: https://example.org/page", slides);
                // A screenshot slide ends right after its pixel size and carries no embed marker.
                Assert.Matches(@"3\. Results\s+notes: " + Activity + @"\s+picture .* 64 x 36 pixels\r?\n", slides);
                // An image slide fills the 960 x 540 slide and carries the embed marker.
                Assert.Matches(@"4\. Poll\s+notes: " + Activity + @"\s+picture .*size 960 x 540, 64 x 36 pixels __PE_POLL_EMBED_ID=", slides);
            }
        }

        [Fact]
        public void ADeckThatCannotChangeIsLeftAsItIsWithANotice()
        {
            string deck = HostSession.Deck("readonly", new[] { "Only" });
            // The attribute is cleared in finally so the deck file can be written again by a later
            // run.
            File.SetAttributes(deck, FileAttributes.ReadOnly);
            try
            {
                using (var host = new HostSession())
                {
                    host.Send("open " + deck);
                    host.WaitFor(@"error_help/\?error_code=read_only_mode_error");
                    host.Browser(insert("insertImageSlidesByBytes", "Poll", Activity));
                    // The notice must appear a second time, now for the insert, not only the one
                    // from opening.
                    host.WaitFor(@"error_code=read_only_mode_error", 2);
                    host.Send("slides");
                    host.WaitFor(@"1\. Only");
                    Assert.DoesNotContain("2. Poll", host.Output);
                }
            }
            finally
            {
                File.SetAttributes(deck, FileAttributes.Normal);
            }
        }

        [Fact]
        public void ProtectedAndFinalDecksGiveTheirNotice()
        {
            string deck = HostSession.Deck("protected", new[] { "One" });
            string final = HostSession.Deck("final", new[] { "Done" }, final: true);
            using (var host = new HostSession())
            {
                // Only opening with the flag makes the deck protected; the same file reopened at
                // the end gives no notice.
                host.Send("open --protected " + deck);
                host.WaitFor(@"""updateWindow"".*error_help/\?error_code=protected_mode_error");
                host.Send("close");
                host.Send("open " + final);
                host.WaitFor(@"""updateWindow"".*error_help/\?error_code=final_mode_error");
                host.Send("close");
                host.Send("open " + deck);
                host.Send("slides");
                host.WaitFor(@"1\. One");
                // One notice for the protected open and one for the final deck.
                Assert.Equal(2, host.Count("_mode_error"));
            }
        }

        [Fact]
        public void PlaceholdersAreTaggedOnOpenAndReplacedByActivity()
        {
            // The blue placeholder picture: light blue upper left, medium blue beside it, dark blue below.
            byte[] blue = HostSession.Png(480, 270, g =>
            {
                // Only slides with this picture and an activity URL in their notes are tagged.
                // White or no URL means no marker.
                g.Clear(Color.FromArgb(20, 45, 75));
                g.FillRectangle(new SolidBrush(Color.FromArgb(100, 180, 210)), 0, 0, 34, 32);
                g.FillRectangle(new SolidBrush(Color.FromArgb(60, 70, 150)), 34, 0, 100, 32);
            });
            byte[] white = HostSession.Png(480, 270, g => g.Clear(Color.White));
            string deck = HostSession.Deck("placeholders", new[] { "Blue", "White", "No activity" },
                new[] { Activity, "https://presenter.jalvorio.com/activities/b2", "" }, new[] { blue, white, blue });
            using (var host = new HostSession())
            {
                host.Send("open " + deck);
                host.Send("slides");
                // The trailing lines pull in slide 3's notes and picture lines.
                var slides = host.WaitFor(@"1\. Blue[\s\S]*3\. No activity.*\n.*\n.*\n").Value;
                Assert.Matches(@"1\. Blue\s+notes: \S+\s+picture .* 480 x 270 pixels __PE_POLL_EMBED_ID=", slides);
                Assert.Matches(@"2\. White\s+notes: \S+\s+picture .* 480 x 270 pixels\r?\n", slides);
                Assert.Matches(@"3\. No activity\s+notes: \s+picture .* 480 x 270 pixels\r?\n", slides);

                // Only slides whose notes hold this URL are updated.
                host.Browser($@"updatePlaceholdersByBytes {{""activityUrls"":[""{Activity}""],""encodedImagesBytes"":[""{picture}""]}}");
                host.WaitFor(@"received \{""action"":""updatePlaceholdersByBytes""");
                host.Send("slides");
                // The new picture takes the placeholder's place and size; only the pixels change,
                // and the marker stays.
                Assert.Matches(@"1\. Blue\s+notes: \S+\s+picture .* at \(96, 108\) size 480 x 270, 64 x 36 pixels __PE_POLL_EMBED_ID=", host.WaitFor(@"1\. Blue.*\n.*\n.*\n", 2).Value);
            }
        }
    }
}

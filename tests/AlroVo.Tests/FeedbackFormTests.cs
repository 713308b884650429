/*
 * Fills the feedback form's rating, comment and e-mail boxes, clicks Send, and expects exactly one
 * message box. Its caption shows which check failed, or that the message was received. The local
 * update server records the posts. UpdateUrl and the feedback settings are restored when the using
 * blocks end.
 */
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using AlroVo.Properties;
using Xunit;

namespace AlroVo.Tests
{
    public class FeedbackFormTests
    {
        /// <summary>
        /// Send checks the rating, a comment for low ratings and the e-mail address, telling the user
        /// in a message box; only checked feedback reaches the server and closes the form.
        /// </summary>
        [Theory]
        [InlineData(0, "Great", "", "Overall Rating", false)]
        [InlineData(2, " ", "", "Rating How can we improve?", false)]
        [InlineData(4, "", "not an address", "Email address validation", false)]
        [InlineData(2, "Too slow", "me@example.com", "Message received", true)]
        public void SendChecksTheFeedbackBeforePostingIt(int rating, string comment, string email, string caption, bool sent)
        {
            using (LocalUpdateServer server = new LocalUpdateServer("1.0.0.0"))
            using (new SettingsSnapshot("UpdateUrl", "FeedbackRating", "FeedbackComments", "EmailAddress"))
            using (DialogAnswerer dialogs = new DialogAnswerer("OK"))
            using (FeedbackForm form = new FeedbackForm())
            {
                // Points the form at the local server so the post can be counted.
                Settings.Default["UpdateUrl"] = server.Url;
                form.Show();
                ((RatingControl)form.Controls.Find("ratingControl", true).Single()).Rating = rating;
                form.Controls.Find("feedbackTextbox", true).Single().Text = comment;
                form.Controls.Find("emailTextbox", true).Single().Text = email;

                ((Button)form.Controls.Find("sendButton", true).Single()).PerformClick();

                // Only the caption's ending is compared, after " - ".
                Assert.EndsWith(" - " + caption, dialogs.Captions.Single());
                // The form hides only after a successful send.
                Assert.Equal(sent, !form.Visible);
                // For the third row the comment is empty, and Contains("") is true for every
                // request, so that row requires that no feedback was posted at all.
                Assert.Equal(sent ? 1 : 0, server.Requests.Count(r => r.StartsWith("POST Feedback ") && r.Contains(comment)));
            }
        }
    }
}

/*
 * Tests the three DBM message-box helpers by calling each through reflection while a Windows Forms
 * timer reads the visible box's caption and text and clicks the expected button. Answer is shared
 * with DatabaseTests. Parallel test runs are turned off at assembly level because Answer acts on
 * every visible form in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageConverter.Tests
{
    public class BoxTests
    {
        /// <summary>
        /// Runs act on this thread while a timer reads each box that it opens, as "caption: text"
        /// (Mono keeps the text in msgbox_text), and presses the named button on it.
        /// </summary>
        internal static List<string> Answer(string button, Action act)
        {
            var seen = new List<string>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList takes a snapshot first, because clicking a button closes its form and
                    // changes OpenForms while it is being enumerated.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.Visible).ToList())
                    {
                        seen.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        // First throws if the box has no button with that text.
                        box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
                    }
                };
                timer.Start();
                // The timer only ticks while act's modal box runs its message loop on this same
                // thread.
                act();
            }
            return seen;
        }

        [Theory]
        [InlineData("Box_error", "Error", "OK")]
        [InlineData("Box_confirm", "Confirmation", "No")]
        [InlineData("Box_display", "Information", "OK")]
        public void Each_box_shows_its_caption_and_gives_back_the_button_pressed(string method, string caption, string button)
        {
            object pressed = null;

            // Invoke hands back the helper's return value, which must equal the clicked button's
            // text.
            var boxes = Answer(button, () => pressed = typeof(DBM).GetMethod(method).Invoke(null, new object[] { "the message" }));

            Assert.Equal(caption + ": the message", Assert.Single(boxes));
            Assert.Equal(button, pressed);
        }
    }
}

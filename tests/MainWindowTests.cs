/*
 * Checks that the form title is the program name. It also checks that the about window, opened by
 * pressing mLabAbout, is hidden rather than disposed when closed, and that the next press shows
 * the same instance again.
 */
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;

namespace Security.Tests
{
    [TestFixture("001")]
    [TestFixture("002")]
    public class MainWindowTests : Form1Driver
    {
        public MainWindowTests(string program) : base(program)
        {
        }

        [Test]
        public void AboutShowsTheProgramsNameAndShowsAgainAfterClosing()
        {
            Assert.AreEqual(Text("name"), Form.Text);
            Mouse("mLabAbout", "OnMouseDown");
            Form about = Get<Form>("_faceForm");
            Assert.IsTrue(about.Visible);
            Assert.IsTrue(about.Controls.Cast<Control>().Any(c => c.Text.Contains(Text("name"))));

            // Close only hides the window here, so the AreSame check below can compare it with the
            // instance the next press shows.
            about.Close();
            Application.DoEvents();
            Assert.IsFalse(about.Visible);
            Mouse("mLabAbout", "OnMouseDown");
            Assert.AreSame(about, Get<Form>("_faceForm"));
            Assert.IsTrue(about.Visible);
        }
    }
}

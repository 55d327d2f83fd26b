/*
 * Drives the batch tab of each program's Form1, once for each fixture argument, "001" and "002". A
 * button starts a job only after connecting and with a valid 16-byte hex key. The radio buttons
 * switch which buttons are enabled, and pressing a running batch button again stops it. Card
 * results are checked through the card file that the driver lays and reads. One test also calls
 * MUR200.dll directly from the test process.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NUnit.Framework;

namespace Security.Tests
{
    [TestFixture("001")]
    [TestFixture("002")]
    public class AutoTabTests : Form1Driver
    {
        public AutoTabTests(string program) : base(program)
        {
        }

        /// <summary>
        /// Buttons on this tab act on mouse down, while the buttons on the manual tab act on mouse
        /// up.
        /// </summary>
        private void Start(string button, string key)
        {
            Type("mTextUserKeyAuto", key);
            Mouse(button, "OnMouseDown");
        }

        /// <summary>
        /// A second press on a running batch button stops it. Its caption returns to the idle text
        /// only after every job flag is false.
        /// </summary>
        private void StopAndWaitForButton(string button, string text)
        {
            Mouse(button, "OnMouseDown");
            Control control = Get<Control>(button);
            WaitFor(() => !Busy && control.Text == text, () => "the loop to stop; button: " + control.Text);
            Assert.AreEqual(Color.DimGray, control.ForeColor);
        }

        [Test]
        public void ButtonsWarnUntilConnectedThenConnectArmsThem()
        {
            // Without a connection, each of the three buttons must say notConnected and leave
            // every job flag false.
            foreach (string button in new[] { "mBtnInitSamAuto", "mBtnInitSubCard1", "mBtnInitUserAuto" })
            {
                Boxes.Clear();
                Start(button, UserKey);
                Said("notConnected");
                Assert.IsFalse(Busy);
            }

            Connect("mBtnInitDeviceAuto", "OnMouseDown");
            Assert.IsTrue(Get<bool>("mIsConnectedDeviceAuto"));
        }

        [Test]
        public void KeyChecksStartNothing()
        {
            Connect("mBtnInitDeviceAuto", "OnMouseDown");
            foreach (string button in new[] { "mBtnInitSamAuto", "mBtnInitSubCard1", "mBtnInitUserAuto" })
            {
                // Tries an empty key, a 15-byte key of 30 digits and a non-hex key starting with
                // Z. Each must give exactly one box and start no job.
                foreach (string key in new[] { "", UserKey.Substring(2), "Z" + UserKey.Substring(1) })
                {
                    Boxes.Clear();
                    Start(button, key);
                    WaitFor(() => Boxes.Count == 1, () => "a box for key \"" + key + "\" on " + button);
                    Assert.IsFalse(Busy);
                }
            }
        }

        [Test]
        public void RadiosSwitchWhichButtonsAreEnabled()
        {
            // radioButton2 enables the single sub card button and the batch user button and
            // disables batch sub cards; mRBtnInitSubCard does the reverse.
            Choose("radioButton2");
            Assert.IsFalse(Get<Control>("mBtnInitSamAuto").Enabled);
            Assert.IsTrue(Get<Control>("mBtnInitSubCard1").Enabled);
            Assert.IsTrue(Get<Control>("mBtnInitUserAuto").Enabled);

            Choose("mRBtnInitSubCard");
            Assert.IsTrue(Get<Control>("mBtnInitSamAuto").Enabled);
            Assert.IsFalse(Get<Control>("mBtnInitSubCard1").Enabled);
            Assert.IsFalse(Get<Control>("mBtnInitUserAuto").Enabled);
        }

        [Test]
        public void BatchSubCardsMakesSubCardsUntilStopped()
        {
            Connect("mBtnInitDeviceAuto", "OnMouseDown");
            Start("mBtnInitSamAuto", UserKey);
            Control button = Get<Control>("mBtnInitSamAuto");
            Assert.AreEqual(Text("stop"), button.Text);
            Assert.AreEqual(Color.Red, button.ForeColor);
            Said("subCardMade");
            StopAndWaitForButton("mBtnInitSamAuto", Text("batchSub"));
        }

        [Test]
        public void OneSubCardIsInitedAndMade()
        {
            Connect("mBtnInitDeviceAuto", "OnMouseDown");
            Choose("radioButton2");
            Start("mBtnInitSubCard1", UserKey);
            Said("initSubCardDone");
        }

        /// <summary>
        /// These declarations let the test reach the same library in its own process; ReadUserCard
        /// gets a 255-byte buffer.
        /// </summary>
        [DllImport("MUR200.dll")]
        private static extern int MUR200Open(int index);

        [DllImport("MUR200.dll")]
        private static extern uint ReadUserCard(byte sourceSam, byte targetSam, byte[] data);

        [Test]
        public void OneSubCardIsMadeWhenTheMotherCardIsMadeAgainFirst()
        {
            Connect("mBtnInitDeviceAuto", "OnMouseDown");
            MUR200Open(0);
            Choose("radioButton2");
            Start("mBtnInitSubCard1", UserKey);
            Said("initSubCardDone");
            WaitFor(() => !Busy, () => "the sub card job to end");

            string[] card = FactoryCard(1);
            // Lays card 1's UID and data under the user key. ReadUserCard from SAM 1 to SAM 2 must
            // then return 0.
            LayCard(new[] { card[0], UserKey, card[2] });
            Assert.AreEqual(0u, ReadUserCard(1, 2, new byte[255]), "the sub card reads a card made under the user key");
        }

        [Test]
        public void BatchUserCardsIssuesEachNewCardOnce()
        {
            Connect("mBtnInitDeviceAuto", "OnMouseDown");
            Choose("radioButton2");
            string[] first = FactoryCard(1);
            LayCard(first);
            Start("mBtnInitUserAuto", UserKey);
            Assert.AreEqual(Text("stop"), Get<Control>("mBtnInitUserAuto").Text);
            WaitFor(() => CardKey == UserKey, () => "the first card to be issued");
            // 1234567890 formats as 00000000499602D2, which sits at hex characters 32–47, data
            // bytes 16–23.
            Assert.AreEqual(CardNumber(1234567890), Card[2].Substring(32, 16));

            string[] issued = Card;
            Said("replaceCard");
            // Blanking the status shows that the prompt is written again while the same card still
            // lies there. The card file must not change in between.
            Get<Label>("mLabStatus").Text = "";
            Said("replaceCard");
            Assert.IsTrue(Busy);
            CollectionAssert.AreEqual(issued, Card, "a card left on the reader is not issued twice");

            string[] second = FactoryCard(2);
            LayCard(second);
            WaitFor(() => CardKey == UserKey, () => "the swapped card to be issued");
            Assert.AreEqual(second[0], Card[0]);
            // The swapped card gets the next number, 1234567891, which is 00000000499602D3.
            Assert.AreEqual(CardNumber(1234567891), Card[2].Substring(32, 16));

            StopAndWaitForButton("mBtnInitUserAuto", Text("batchUser"));
        }

        [Test]
        public void BatchUserCardsCountsTheMissesWithNoCard()
        {
            Connect("mBtnInitDeviceAuto", "OnMouseDown");
            Choose("radioButton2");
            Start("mBtnInitUserAuto", UserKey);
            // With no card file, every pass is a miss, so the status counts 1 and then 2.
            Said("noUserCard", 1);
            Said("noUserCard", 2);
            StopAndWaitForButton("mBtnInitUserAuto", Text("batchUser"));
        }

        [Test]
        public void ClosingTheWindowEndsTheBatchUserCardLoop()
        {
            Connect("mBtnInitDeviceAuto", "OnMouseDown");
            Choose("radioButton2");
            LayCard(FactoryCard(1));
            Start("mBtnInitUserAuto", UserKey);
            WaitFor(() => CardKey == UserKey, () => "the card to be issued");

            // Closing the form must end the loop by itself. Teardown then skips closing, because
            // the form is already disposed.
            Form.Close();
            WaitFor(() => !Busy, () => "the loop to end with the window");
        }
    }
}

/*
 * Drives the manual tab of each program's Form1 with mouse-up presses. It covers connecting,
 * issuing a factory card under the user key and recovering an issued card back under its factory
 * key. Each test lays card lines in the card file and reads them back afterwards. Every rejected
 * input must leave that file unchanged.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CCWin.SkinControl;
using NUnit.Framework;

namespace Security.Tests
{
    [TestFixture("001")]
    [TestFixture("002")]
    public class ManualTabTests : Form1Driver
    {
        public ManualTabTests(string program) : base(program)
        {
        }

        private void IssueAndWait(string key)
        {
            Type("mTextUserKey", key);
            Mouse("mBtnInitSam", "OnMouseUp");
            WaitFor(() => !Busy, () => "the issue job to end");
        }

        [Test]
        public void ConnectSaysConnected()
        {
            Connect("mBtnInitDevice", "OnMouseUp");
        }

        [Test]
        public void ConnectWithoutConfigFileSaysNotFound()
        {
            // CreateDirectory returns the existing folder on later runs. With no configuration
            // file there, connecting must fail and leave the device flag false.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mur200-no-config")).FullName;
            Mouse("mBtnInitDevice", "OnMouseUp");
            Said("configMissing");
            Assert.IsFalse(Get<bool>("mIsConnectedDevice"));
        }

        [Test]
        public void IssueRemakesAFactoryCardUnderTheUserKey()
        {
            string[] factory = FactoryCard(1);
            LayCard(factory);
            Connect("mBtnInitDevice", "OnMouseUp");
            IssueAndWait(UserKey);
            Said("userCardMade");

            string[] card = Card;
            Assert.AreEqual(factory[0], card[0]);
            Assert.AreEqual(UserKey, card[1]);
            // Hex characters 32–47 are data bytes 16–23, which hold the running number 1234567890.
            // Characters 48–63 are bytes 24–31, and they must match the factory card.
            Assert.AreEqual(CardNumber(1234567890), card[2].Substring(32, 16));
            Assert.AreEqual(factory[2].Substring(48, 16), card[2].Substring(48, 16), "the tag, encrypted afresh for the UID");
        }

        [Test]
        public void IssueChecksLeaveTheCardAsItWas()
        {
            string[] factory = FactoryCard(1);
            LayCard(factory);
            // Issuing before connecting must be refused; the other checks run after connecting.
            IssueAndWait(UserKey);
            Said("notConnected");

            Connect("mBtnInitDevice", "OnMouseUp");
            IssueAndWait("");
            Said("enterKey");
            IssueAndWait(UserKey.Substring(2));
            Said("keyLength");
            IssueAndWait("Z" + UserKey.Substring(1));
            Said("notHex");
            CollectionAssert.AreEqual(factory, Card);

            // With no card file there is no card, and the failed issue must not create one.
            File.Delete(CardPath);
            IssueAndWait(UserKey);
            Said("noCard");
            Assert.IsFalse(File.Exists(CardPath));

            // A card whose key line is already the user key must fail to read and stay as it is.
            string[] issued = { factory[0], UserKey, factory[2] };
            LayCard(issued);
            IssueAndWait(UserKey);
            Said("readFailed");
            CollectionAssert.AreEqual(issued, Card);

            // 510 zero hex digits make 255 zero bytes of data, which the program must reject as an
            // invalid card.
            string[] untagged = { factory[0], factory[1], new string('0', 510) };
            LayCard(untagged);
            IssueAndWait(UserKey);
            Said("invalidCard");
            CollectionAssert.AreEqual(untagged, Card);
        }

        private void RecoverAndWait(string oldKey)
        {
            Type("mTextUserKey", oldKey);
            Mouse("mBtnRecoverCard", "OnMouseUp");
            WaitFor(() => !Busy, () => "the recover job to end");
        }

        [Test]
        public void RecoverPutsTheCardBackUnderTheFactoryKey()
        {
            string[] factory = FactoryCard(2);
            // Card 2 is laid as if it had been issued: its own UID and data, but the user key.
            LayCard(new[] { factory[0], UserKey, factory[2] });
            Choose("mRBtnRecoverCard");
            Assert.IsTrue(Get<Control>("mBtnRecoverCard").Visible);
            Assert.IsFalse(Get<Control>("mBtnInitSam").Visible);
            Assert.AreEqual(Text("waterOldKey"), Get<SkinWaterTextBox>("mTextUserKey").WaterText);

            RecoverAndWait(UserKey);
            Said("userCardMade");
            string[] card = Card;
            Assert.AreEqual(factory[1], card[1], "back under the factory key");
            Assert.AreEqual(factory[2].Substring(48, 16), card[2].Substring(48, 16));

            Choose("mRBtnIssueCard");
            Assert.IsTrue(Get<Control>("mBtnInitSam").Visible);
            Assert.IsFalse(Get<Control>("mBtnRecoverCard").Visible);
            Assert.AreEqual(Text("waterKey"), Get<SkinWaterTextBox>("mTextUserKey").WaterText);
        }

        [Test]
        public void RecoverChecksLeaveTheCardAsItWas()
        {
            string[] factory = FactoryCard(2);
            string[] issued = { factory[0], UserKey, factory[2] };
            LayCard(issued);
            Choose("mRBtnRecoverCard");

            RecoverAndWait(UserKey.Substring(2));
            Said("oldKeyLength");
            RecoverAndWait("Z" + UserKey.Substring(1));
            Said("oldKeyNotHex");
            // This key has the right length and is valid hex, but its first byte is wrong, so only
            // the card read can fail.
            RecoverAndWait("FF" + UserKey.Substring(2));
            Said("readFailed");
            CollectionAssert.AreEqual(issued, Card);
        }
    }
}

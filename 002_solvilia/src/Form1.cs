/*
 * Drives a smart-card issuing window through the ApduHelper reader calls: connecting the reader,
 * preparing a sub card from a 16-byte user key, writing and checking user cards, and recycling
 * user cards back to the factory key. Button handlers on the UI thread validate input, then start
 * one worker thread (HandleThread, InitSubCardThread, AutoThread, AutoThreadForUser or
 * RecoveryUserCardThread). Five busy flags, guarded by mLockObject, keep these workers from
 * overlapping. Workers report progress through WriteLogcat and ShowMessage, which marshal onto the
 * UI thread. The two auto loops stop when their flag is cleared by a second click or by closing
 * the form.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using CCWin;
using System.Security.Cryptography;

namespace solvilia
{
    public partial class Form1 : CCWin.CCSkinMain
    {
        #region 成员

        /// <summary>
        /// Passed as the first two arguments to every MakeSam, InitSam, MakeUserCard, ReadUserCard
        /// and InitUserCard call in this class, so all card operations use the same pair of slots.
        /// </summary>
        private byte m_Source_SAM = 0x01;
        private byte m_Target_SAM = 0x02;

        /// <summary>
        /// Single lock shared by the UI handlers, the worker threads and the Invoke helpers. It
        /// guards the busy flags and mIsClosing.
        /// </summary>
        private object mLockObject = new object();

        /// <summary>
        /// Set by either connect button and required by the manual sub-card button. The auto
        /// buttons check mIsConnectedDeviceAuto instead, which only the auto connect button sets.
        /// </summary>
        private bool mIsConnectedDevice = false;
        /// <summary>
        /// Chooses the branch in HandleThread. Only the value 1 has a branch, so any other value
        /// makes the thread do nothing but toggle mIsRunning.
        /// </summary>
        private int mHandleThreadStep = 0;
        /// <summary>
        /// 16 ASCII bytes used as the sub-card key when a user card is checked before issuing and
        /// when it is recycled. The card marker is therefore written and read under this key in
        /// those states.
        /// </summary>
        private byte[] mFactoryDefaultKey = Util.ASCStringToByteArray("DEFAULT-KEY-0000");
        /// <summary>
        /// Filled from the recycle text box in mBtnRecoverCard_MouseUp. It is sized to exactly the
        /// 16 bytes OnMakeSam copies.
        /// </summary>
        private byte[] mOldUserKey = new byte[2 * 8];
        /// <summary>
        /// Source of the 8-byte id written into each user card. It starts at 1234567890 on every
        /// run and is incremented only after a successful OnMakeUserCard.
        /// </summary>
        private ulong mUid = 1234567890;
        /// <summary>
        /// One-shot clear timer for the status label. WriteLogcat restarts it, so the label empties
        /// a fixed interval after the last message, not the first.
        /// </summary>
        private System.Timers.Timer mTimer2 = new System.Timers.Timer();

        /// <summary>
        /// Re-allocated as an 8-byte array by each auto button before its key is parsed.
        /// OnMakeSamForAuto copies it into the front of its 32-byte factor buffer.
        /// </summary>
        private byte[] mDispersionFactorKey;
        /// <summary>
        /// Parsed user key shared with the worker threads. It is overwritten by whichever handler
        /// ran last, from either the manual or the auto text box.
        /// </summary>
        private byte[] mUserKey;

        /// <summary>
        /// Set under the lock in Form1_FormClosing. The Invoke helpers check it so that a worker
        /// thread stops marshalling calls onto a form that is closing.
        /// </summary>
        private bool mIsClosing = false;
        /// <summary>
        /// Busy flags, one per kind of worker: manual issue, recycle, one-shot sub card, auto sub
        /// card and auto user card. Each handler rejects a click while any of the others is set.
        /// </summary>
        private bool mIsRunning = false;
        private bool mIsRecovery = false;
        private bool mIsConnectedDeviceAuto = false;

        private bool mIsInitSubCard = false;
        private bool mIsAutoWriteUserCard = false;
        private bool mIsAutoWriteSubCard = false;
        /// <summary>
        /// Serial of the last card written by AutoThreadForUser. The loop waits instead of writing
        /// again while that same card is still on the reader.
        /// </summary>
        private byte[] mCompleteUserCardNumber = new byte[4];

        /// <summary>
        /// Delegate types matching the helper methods, so each helper can re-invoke itself on the
        /// UI thread through Control.Invoke.
        /// </summary>
        private delegate void AutoThreadGotoFinishDelegate(int threadCmd);
        private delegate void ClearLogcatDelegate();
        private delegate void DelegateShowMessage(int msgWhat, string msg);
        private delegate void DelegateWriteLogcat(string logcat, int flag);

        /// <summary>
        /// Empties the status label. It is called from the System.Timers.Timer callback on a pool
        /// thread, so it re-enters itself on the UI thread through Invoke. Any exception, including
        /// one from Invoke during shutdown, is swallowed.
        /// </summary>
        public void ClearLogcat()
        {
            try
            {
                if (InvokeRequired)
                {
                    // The closing check only runs on the cross-thread path, because calling Invoke
                    // while the form is being closed can fail or block.
                    lock (mLockObject)
                    {
                        if (mIsClosing)
                        {
                            return;
                        }
                    }

                    ClearLogcatDelegate dele = new ClearLogcatDelegate(ClearLogcat);
                    Invoke(dele);
                }
                else
                {
                    this.mLabStatus.Text = "";
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Shows a status line on the UI thread. Flag 1 shows it in red, and any other flag shows
        /// it in indigo; " !" is appended either way. Workers call it freely, and off-thread calls
        /// are re-dispatched with their arguments through Invoke.
        /// </summary>
        public void WriteLogcat(string logcat, int flag)
        {
            try
            {
                if (InvokeRequired)
                {
                    lock (mLockObject)
                    {
                        if (mIsClosing)
                        {
                            return;
                        }
                    }

                    DelegateWriteLogcat dele = new DelegateWriteLogcat(WriteLogcat);
                    Invoke(dele, new object[] { logcat, flag });
                }
                else
                {
                    if (flag == 1)
                    {
                        this.mLabStatus.Text = logcat + " !";
                        this.mLabStatus.ForeColor = Color.Red;
                    }
                    else
                    {
                        this.mLabStatus.Text = logcat + " !";
                        this.mLabStatus.ForeColor = Color.Indigo;
                    }
                    // Stopping and then starting the timer resets its countdown. For example, two
                    // messages 2 s apart keep the second visible for the full interval instead of
                    // clearing it 2 s early.
                    mTimer2.Enabled = false;
                    mTimer2.Stop();

                    mTimer2.Enabled = true;
                    mTimer2.Start();
                }
            }
            catch (Exception e)
            {
            }
        }

        #endregion

        #region 构造

        /// <summary>
        /// Builds the designer controls and then prepares the clear timer. The timer is only
        /// started later, by WriteLogcat.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            // Overrides the designer's SelectedIndex of 1, so the window opens on the manual
            // issuance tab.
            this.skinTabControl1.SelectedIndex = 0;

            // The interval is in milliseconds, so the status text clears about 3.5 s after the
            // last WriteLogcat. Elapsed is raised on a pool thread, which is why mTimer2_Tick goes
            // through ClearLogcat's Invoke path.
            mTimer2.Interval = 3456;
            mTimer2.Elapsed += new System.Timers.ElapsedEventHandler(mTimer2_Tick);
        }

        /// <summary>
        /// Fires once per start: it disables and stops the timer before clearing, so the timer
        /// stays idle until the next WriteLogcat restarts it.
        /// </summary>
        private void mTimer2_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            mTimer2.Enabled = false;
            mTimer2.Stop();
            ClearLogcat();
        }
        #endregion

        #region 处理连接设备按钮

        /// <summary>
        /// Auto-tab connect. It refuses while any worker is busy, opens and configures the reader,
        /// loads the XML configuration, then runs the mother-card step. Unlike the manual connect,
        /// it sets both connected flags, which unlocks all three auto-tab buttons.
        /// </summary>
        private void mBtnInitDeviceAuto_MouseDown(object sender, MouseEventArgs e)
        {
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("Is issuing, please wait ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("Recycling card，please wait ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("Initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("Auto initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("Auto initializing user card，please wait ...");
                    return;
                }
            }

            // Reader bring-up in fixed order: init, open at index 0, then ISO 14443 Type A
            // configuration. The same sequence appears in the manual connect and recycle handlers.
            ApduHelper.MUR200Init();
            ApduHelper.MUR200Open(0);
            ApduHelper.PcdConfig(ApduHelper.ISO14443_TYPEA);
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes("CpuCardConfig.xml");
            // The file name is passed as ASCII bytes by reference to the first element. A result
            // of 0 is treated as a missing file and ends the handler before the connected flags
            // are set.
            uint result = ApduHelper.Load_XML_ConfigFile(ref bytes[0]);
            if (result == 0)
            {
                MyMessageBox.ShowError("Configuration file not found！");
                return;
            }
            else
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP|ApduHelper.LED_G), 20, 1, 1);
            }

            // OnMakeMotherCard reports its own outcome and returns nothing, so the connected flags
            // are set whenever the configuration file loaded.
            OnMakeMotherCard();
            this.mIsConnectedDeviceAuto = true;
            this.mIsConnectedDevice = true;
        }

        /// <summary>
        /// Manual-tab connect. It repeats the auto connect's busy checks and reader bring-up, but
        /// sets only mIsConnectedDevice, so the auto-tab buttons still report that the device is
        /// not connected.
        /// </summary>
        private void mBtnInitDevice_MouseUp(object sender, MouseEventArgs e)
        {
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("Is issuing, please wait ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("Recycling card，please wait ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("Initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("Auto initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("Auto initializing user card，please wait ...");
                    return;
                }
            }

            ApduHelper.MUR200Init();
            ApduHelper.MUR200Open(0);
            ApduHelper.PcdConfig(ApduHelper.ISO14443_TYPEA);
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes("CpuCardConfig.xml");
            uint result = ApduHelper.Load_XML_ConfigFile(ref bytes[0]);
            if (result == 0)
            {
                MyMessageBox.ShowError("Configuration file not found！");
                return;
            }
            else
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
            }
            // A 300 ms pause between the configuration beep and the first mother-card call. The
            // same delay separates consecutive card commands throughout this class.
            Thread.Sleep(300);
            OnMakeMotherCard();
            this.mIsConnectedDevice = true;
        }

        /// <summary>
        /// Calls ApduHelper.MakeMotherCard with a 16-byte buffer and retries once after 300 ms. It
        /// beeps, then logs success or shows a modal message asking to re-seat the mother card, and
        /// tells its caller nothing.
        /// </summary>
        private void OnMakeMotherCard()
        {
            uint result = 0;
            byte[] deviceKey = new byte[16];
            
            result = ApduHelper.MakeMotherCard(ref deviceKey[0]);
            if (result != ApduHelper.STATUS_SUCCESS)
            {
                Thread.Sleep(300);
                result = ApduHelper.MakeMotherCard(ref deviceKey[0]);
                if (result != ApduHelper.STATUS_SUCCESS)
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                    ShowMessage(0, "Failed to connect the mother card. Please remove and insert the mother card once and reconnect it.！");
                }
                else
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                    this.WriteLogcat("Connect successful！", 0);
                }
            }
            else
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                this.WriteLogcat("Connect successful！", 0);
            }

        }

        #endregion

        #region 处理SAM卡按钮

        /// <summary>
        /// Manual issue button. It checks the busy flags, the connected flag and the key text,
        /// parses the key into mUserKey, then starts HandleThread at step 1. Validation failures
        /// show a warning and start nothing.
        /// </summary>
        private void mBtnInitSam_MouseUp(object sender, MouseEventArgs e)
        {
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("Is issuing, please wait ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("Recycling card，please wait ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("Initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("Auto initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("Auto initializing user card，please wait ...");
                    return;
                }
            }

            // Only mIsConnectedDevice is checked here, so a connection made from either tab allows
            // manual issuing.
            if (!this.mIsConnectedDevice)
            {
                MyMessageBox.ShowWarning("Device is not connected, please connect device！");
                return;
            }

            if (this.mTextUserKey.Text.Trim().Equals(""))
            {
                MyMessageBox.ShowWarning("Please input user key！");
                return;
            }

            // The key must be exactly 32 characters after trimming, two hex characters for each of
            // the 16 key bytes.
            if (this.mTextUserKey.Text.Trim().Length != 2 * 16)
            {
                MyMessageBox.ShowWarning("Please input 16 bytes user key！");
                return;
            }

            try
            {
                // The text is split into 2-character pieces and converted to bytes. Any exception
                // from the conversion is reported as non-hex input, and mUserKey keeps its
                // previous value.
                String[] keyArray = Util.StringToStringArray(this.mTextUserKey.Text.Trim(), 2);
                mUserKey = Util.StringArrayToByteArray(keyArray, keyArray.Length);
            }
            catch (Exception ex)
            {
                MyMessageBox.ShowError("Input error, please enter hex number！");
                return;
            }

            // mIsRunning is set here as well as in HandleThread, so a second click before the
            // thread starts is already rejected by the busy check.
            this.mHandleThreadStep = 1;
            this.mIsInitSubCard = false;
            this.mIsRunning = true;
            Thread thread = new Thread(new ThreadStart(this.HandleThread));
            thread.Start();

            WriteLogcat("Start init sub card, please wait ...", 0);
        }

        /// <summary>
        /// Sets up the sub card through ApduHelper.MakeSam with a 16-byte key and a 32-byte factor
        /// buffer. Returns 0 on success and 1 on failure; callers treat any value above 0 as
        /// failure. isBeep only controls the beep and status line, so callers can retry silently
        /// first and report only on the last try.
        /// </summary>
        private uint OnMakeSam(byte[] key, bool isBeep)
        {
            byte[] subKey = new byte[]{ 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF
                                   , 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF};

            byte[] factorKey = new byte[32];

            // With a null key the 16 0xFF bytes are used. Otherwise the first 16 bytes of key are
            // copied, so key must hold at least 16 bytes or Array.Copy throws.
            if (key != null)
            {
                Array.Copy(key, 0, subKey, 0, 16);
            }

            // The factor buffer is freshly allocated here and never filled, unlike
            // OnMakeSamForAuto, which copies mDispersionFactorKey into it.
            uint result = ApduHelper.MakeSam(m_Source_SAM, m_Target_SAM, ref subKey[0], ref factorKey[0], 48, 0, 48);
            if (result == ApduHelper.STATUS_SUCCESS)
            {
                if (isBeep)
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                    WriteLogcat("Make sub card success ！", 0);
                }
                return 0;
            }

            if (isBeep)
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                this.WriteLogcat("Make sub card failed ！", 1);
            }

            return 1;
        }

        /// <summary>
        /// One ApduHelper.InitSam attempt with a 0/1 result like OnMakeSam. The failure message box
        /// is shown whatever isBeep is, because it is outside the isBeep check.
        /// </summary>
        private int OnInitSam2(bool isBeep)
        {
            uint result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
            if (result == ApduHelper.STATUS_SUCCESS)
            {
                if (isBeep)
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                }
                return 0;
            }

            if (isBeep)
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
            }
            // ShowMessage blocks the calling worker thread until the modal box is dismissed,
            // because it uses Invoke rather than BeginInvoke.
            this.ShowMessage(0, "Failed to initialize the child SIM card !");
            return 1;
        }

        /// <summary>
        /// Marshals a message to the UI thread. Only msgWhat 0 does anything (a plain MessageBox);
        /// other values are ignored, and exceptions are swallowed.
        /// </summary>
        private void ShowMessage(int msgWhat, string msg)
        {
            try
            {
                if (InvokeRequired)
                {
                    DelegateShowMessage dele = new DelegateShowMessage(ShowMessage);
                    Invoke(dele, new object[] { msgWhat, msg });
                }
                else
                {
                    switch (msgWhat)
                    {
                        case 0:
                            {
                                MessageBox.Show(msg);
                                break;
                            }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Re-runs ApduHelper.MakeMotherCard with a 16-byte 0xFF buffer, trying twice back to back
        /// without a pause. Returns 0 on success and 1 if both attempts fail. Workers call it to
        /// recover when InitSam fails.
        /// </summary>
        private int OnMakeMotherCard2()
        {
            byte[] deviceKey = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

            uint result = ApduHelper.MakeMotherCard(ref deviceKey[0]);
            if (result == ApduHelper.STATUS_SUCCESS)
            {
                return 0;
            }

            result = ApduHelper.MakeMotherCard(ref deviceKey[0]);
            if (result == ApduHelper.STATUS_SUCCESS)
            {
                return 0;
            }

            return 1;
        }

        #endregion

        #region 处理UserCard按钮

        private void mBtnInitUserCard_MouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Writes the issued-card record onto the card on the reader. It reads the card serial,
        /// builds a 255-byte buffer, and calls MakeUserCard with one retry. On success it beeps,
        /// logs and advances mUid. CheckThisCardIsIssue later reads back the encrypted marker this
        /// method writes.
        /// </summary>
        private bool OnMakeUserCard()
        {
            byte[] num = new byte[4];
            // The 4-byte serial read here both proves a card is present and seeds the encryption
            // key below. A missing card stops the method before any write.
            if (!GetUserCardNumber(num))
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                ShowMessage(0, "User card not found, please place user card!");
                return false;
            }

            byte[] bytes = new byte[255];
            //卡类型
            byte[] cardType = Util.ASCStringToByteArray("USERCRD3");
            //该ID为用户自定义的，不能为空！
            byte[] subCardUid = new byte[8];
            // mUid is stored big-endian, most significant byte first. For example, 1234567890 is
            // 0x499602D2, so subCardUid becomes 00 00 00 00 49 96 02 D2, and the next card gets D3
            // in the last byte.
            ulong tempUid = mUid;
            for (int i = 7; i >= 0; i--)
            {
                subCardUid[i] = (byte)(tempUid & 0xffUL);
                tempUid >>= 8;
            }

            //清空卡内容
            System.Array.Clear(bytes, 0, 2 * 8);
            // Buffer layout: bytes 0–15 zeroed, bytes 16–23 the id, and from byte 24 the encrypted
            // marker. The rest of the 255 bytes stays zero.
            System.Array.Copy(subCardUid, 0, bytes, 2 * 8, 8);

            // The 16-byte factor key is the card's 4 serial bytes as hex text followed by a fixed
            // 24-digit hex suffix, 32 hex digits in all. The marker therefore only decrypts with
            // the serial of the same physical card.
            byte[] factorKey = Util.HexStringToByteArray(Util.ByteArrayToHexString(num, 0, 4) + "0123456789ABCDEF01234567");

            // The 8 ASCII bytes "USERCRD3" are Triple-DES encrypted under that key.
            // CheckThisCardIsIssue decrypts the 8 bytes at offset 24 and compares them with the
            // same text.
            byte[] cipherKey = TripleDESHelper.TripleDESEncrypt(cardType, factorKey);
            Array.Copy(cipherKey, 0, bytes, 3 * 8, cipherKey.Length);

            // One immediate retry with no pause. A second failure gives the failure beep, a red
            // status and false.
            uint result = ApduHelper.MakeUserCard(m_Source_SAM, m_Target_SAM, ref bytes[0]);
            if (result != ApduHelper.STATUS_SUCCESS)
            {
                result = ApduHelper.MakeUserCard(m_Source_SAM, m_Target_SAM, ref bytes[0]);
                if (result != ApduHelper.STATUS_SUCCESS)
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                    WriteLogcat("Failed to create user card !", 1);
                    return false;
                }
            }

            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
            // The id advances only after a successful write, so a failed attempt reuses the same
            // id on the next card.
            mUid++;
            WriteLogcat("Make user card successful !", 0);
            return true;
        }


        #endregion

        #region 处理线程

        /// <summary>
        /// Reads the user card with one retry and checks its marker. It returns 0 only when the 8
        /// bytes at offset 24 decrypt, under the key derived from uid, to "USERCRD3". A read
        /// failure returns ApduHelper's nonzero code and a bad marker returns 1, so callers treat
        /// anything above 0 as "stop".
        /// </summary>
        private uint CheckThisCardIsIssue(byte[] uid)
        {
            byte[] bytes = new byte[255];
            uint result = ApduHelper.ReadUserCard(m_Source_SAM, m_Target_SAM, ref bytes[0]);
            if (result != ApduHelper.STATUS_SUCCESS)
            {
                result = ApduHelper.ReadUserCard(m_Source_SAM, m_Target_SAM, ref bytes[0]);
                if (result != ApduHelper.STATUS_SUCCESS)
                {
                    ShowMessage(0, "Failed to read card, please place user card or key error!");
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                    return result;
                }
            }

            // Without a serial no key can be derived, so a null uid counts as failure even after a
            // good read.
            if (uid == null)
            {
                return 1;
            }

            byte[] factorKey = Util.HexStringToByteArray(Util.ByteArrayToHexString(uid, 0, 4) + "0123456789ABCDEF01234567");
            // Uses the same derivation as OnMakeUserCard: serial hex plus the fixed suffix. Bytes
            // 24–31 of the read buffer are decrypted.
            byte[] decrypt = TripleDESHelper.TripleDESDecrypt(Util.GetSubByteArray(bytes, 3 * 8, 8), factorKey);

            // A mismatch means the card was written for another serial, under another sub-card
            // key, or never written. Only this path logs "Invalid user card", because read
            // failures already showed a message box.
            if (!("USERCRD3".Equals(Util.ByteArrayToAsciiString(decrypt))))
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                WriteLogcat("Invalid user card！", 1);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Manual issue worker. Step 1 runs this sequence: detect the card, InitSam (re-making the
        /// mother card if needed), set up the sub card with mFactoryDefaultKey, and verify the
        /// marker. It then repeats InitSam, sets up the sub card with mUserKey, runs InitUserCard
        /// with a 0xFF key, and writes the marker again with OnMakeUserCard. Any failing stage
        /// returns, and finally always clears mIsRunning.
        /// </summary>
        private void HandleThread()
        {
            lock (mLockObject)
            {
                mIsRunning = true;
            }

            try
            {
                // The step is copied once on entry, so changes to mHandleThreadStep while the
                // thread runs do not affect it.
                int step = mHandleThreadStep;
                uint result = 0;
                switch (step)
                {
                    case 1:
                        {
                            byte[] num = new byte[4];
                            // Reads the card serial first. The same num is used later to verify
                            // the marker under the factory-key sub card.
                            if (!GetUserCardNumber(num))
                            {
                                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                                ShowMessage(0, "User card not found, please place user card!");
                                return;
                            }

                            this.WriteLogcat("Checking the sub card, please wait ..", 0);
                            // If InitSam fails, the mother card is re-made and InitSam is tried
                            // once more via OnInitSam2, which shows its own message on failure.
                            // The flow only continues once one of these succeeds.
                            result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                            if (result != ApduHelper.STATUS_SUCCESS)
                            {
                                Thread.Sleep(300);
                                if (this.OnMakeMotherCard2() > 0)
                                {
                                    this.WriteLogcat("Failed to initialize the sub sam card !", 1);
                                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                                    return;
                                }
                                Thread.Sleep(300);
                                if (this.OnInitSam2(false) > 0)
                                {
                                    return;
                                }
                            }

                            Thread.Sleep(300);
                            this.WriteLogcat("Checking the sub card, please wait ... .", 0);
                            // The nested ifs treat 0 as success. If the factory-key sub card
                            // cannot be made, the thread ends silently because isBeep is false.
                            if (this.OnMakeSam(mFactoryDefaultKey, false) <= 0)
                            {
                                this.WriteLogcat("Checking the user card, please wait ...", 0);
                                // The card must already carry a valid marker readable under the
                                // factory key before it is re-keyed. RecoveryUserCardThread leaves
                                // a card in that state.
                                if (this.CheckThisCardIsIssue(num) <= 0)
                                {
                                    this.WriteLogcat("Checking the user card, please wait ... .", 0);
                                    Thread.Sleep(300);
                                    this.WriteLogcat("Initialize the sub sam card, please wait ..", 0);
                                    // InitSam runs again before re-keying, with the same
                                    // mother-card fallback, now with audible feedback.
                                    result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                                    if (result != ApduHelper.STATUS_SUCCESS)
                                    {
                                        Thread.Sleep(300);
                                        if (this.OnMakeMotherCard2() > 0)
                                        {
                                            this.WriteLogcat("Failed to initialize the sub sam card !", 1);
                                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                                            return;
                                        }
                                        Thread.Sleep(300);
                                        if (this.OnInitSam2(true) > 0)
                                        {
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                                    }

                                    Thread.Sleep(300);
                                    this.WriteLogcat("Initialize the sub sam card, please wait ... .", 0);
                                    // Here isBeep is true, so the sub card beeps and logs "Make
                                    // sub card success" or the failure before the user-card steps.
                                    if (this.OnMakeSam(mUserKey, true) <= 0)
                                    {
                                        // 16 bytes of 0xFF passed by reference to InitUserCard.
                                        // The same value is used by AutoThreadForUser and
                                        // RecoveryUserCardThread.
                                        byte[] bytes = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF
                                                                  , 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

                                        this.WriteLogcat("Initialize the user card, please wait ..", 0);
                                        Thread.Sleep(300);
                                        result = ApduHelper.InitUserCard(m_Source_SAM, m_Target_SAM, ref bytes[0]);
                                        if (result == ApduHelper.STATUS_SUCCESS)
                                        {
                                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                                        }
                                        else
                                        {
                                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                                            this.WriteLogcat("Failed to initialize the user card !", 1);
                                            return;
                                        }
                                        Thread.Sleep(300);
                                        this.WriteLogcat("Initialize the user card, please wait ... ...", 0);
                                        // Writes a fresh marker and the next mUid, now under the
                                        // sub card keyed with mUserKey. OnMakeUserCard reports its
                                        // own result, so the return value is not needed here.
                                        this.OnMakeUserCard();
                                    }
                                }
                            }

                            break;
                        }
                }
            }
            finally
            {
                // Clears the busy flag on every exit path, including early returns and exceptions,
                // so the buttons are usable again.
                lock (mLockObject)
                {
                    mIsRunning = false;
                }
            }
        }

        #endregion

        #region 自动

        /// <summary>
        /// Start/stop toggle for AutoThread. A first click validates the auto key, marks the button
        /// "Stop" and starts the loop. A second click only clears mIsAutoWriteSubCard, so the loop
        /// exits at its next check. AutoThread's finally then restores the button through
        /// AutoThreadGotoFinish(1).
        /// </summary>
        private void mBtnInitSamAuto_MouseDown(object sender, MouseEventArgs e)
        {
            // Checked before the busy checks and outside the lock. mIsAutoWriteSubCard is left out
            // of the busy checks because it is this button's own toggle.
            if (!mIsConnectedDeviceAuto)
            {
                MessageBox.Show("Device is not connected, please connect device！");
                return;
            }

            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("Is issuing, please wait ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("Recycling card，please wait ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("Initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("Auto initializing user card，please wait ...");
                    return;
                }
            }

            lock (mLockObject)
            {
                // The flag test and the flag set share one lock, so two quick clicks cannot start
                // two loops.
                if (!this.mIsAutoWriteSubCard)
                {
                    if (this.mTextUserKeyAuto.Text.Trim().Equals(""))
                    {
                        MyMessageBox.ShowWarning("Please enter user key！");
                        return;
                    }

                    if (this.mTextUserKeyAuto.Text.Trim().Length != 2 * 16)
                    {
                        MyMessageBox.ShowWarning("Please input 16 bytes user key！");
                        return;
                    }
                    // A new 8-byte dispersion array is made on every start. It is made before the
                    // key is parsed, so it changes even when parsing then fails.
                    mDispersionFactorKey = new byte[8];
                    try
                    {
                        String[] keyArray = Util.StringToStringArray(this.mTextUserKeyAuto.Text.Trim(), 2);
                        mUserKey = Util.StringArrayToByteArray(keyArray, keyArray.Length);
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.ShowError("Input error, please enter hex number！");
                        return;
                    }

                    // The UI is changed before the thread starts. AutoThreadGotoFinish(1) is what
                    // undoes it, however the loop ends.
                    this.mBtnInitSamAuto.Text = "Stop";
                    this.mBtnInitSamAuto.ForeColor = Color.Red;
                    this.mIsAutoWriteSubCard = true;
                    Thread thread = new Thread(new ThreadStart(this.AutoThread));
                    thread.Start();
                }
                else
                {
                    // Stop request. The running loop sees the cleared flag within about 100–300
                    // ms, at its next lock check.
                    this.mIsAutoWriteSubCard = false;
                }
            }
        }

        /// <summary>
        /// One-shot sub-card setup from the auto tab. It requires the auto connection, no busy
        /// worker and a valid 32-character key, then runs InitSubCardThread once with mUserKey.
        /// </summary>
        private void mBtnInitSubCard1_MouseDown(object sender, MouseEventArgs e)
        {
            if (!mIsConnectedDeviceAuto)
            {
                MessageBox.Show("Device is not connected, please connect device！");
                return;
            }

            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("Is issuing, please wait ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("Recycling card，please wait ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("Initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("Auto initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("Auto initializing user card，please wait ...");
                    return;
                }
            }

            if (this.mTextUserKeyAuto.Text.Trim().Equals(""))
            {
                MyMessageBox.ShowWarning("Please enter a user key！");
                return;
            }

            if (this.mTextUserKeyAuto.Text.Trim().Length != 2 * 16)
            {
                MyMessageBox.ShowWarning("Please enter a 16-byte user key！");
                return;
            }
            mDispersionFactorKey = new byte[8];

            try
            {
                String[] keyArray = Util.StringToStringArray(this.mTextUserKeyAuto.Text.Trim(), 2);
                mUserKey = Util.StringArrayToByteArray(keyArray, keyArray.Length);
            }
            catch (Exception ex)
            {
                MyMessageBox.ShowError("Input error, please enter hexadecimal number！");
                return;
            }

            // Set before the thread starts, so a quick second click on any button is already
            // refused.
            this.mIsInitSubCard = true;
            Thread thread = new Thread(new ThreadStart(this.InitSubCardThread));
            thread.Start();
        }

        /// <summary>
        /// Single sub-card pass: InitSam (re-making the mother card and retrying if needed), then
        /// OnMakeSam with mUserKey and beeps. It logs success only when every step succeeded, and
        /// finally clears mIsInitSubCard.
        /// </summary>
        private void InitSubCardThread()
        {
            lock (mLockObject)
            {
                this.mIsInitSubCard = true;
            }

            try
            {
                uint result = 0;

                this.WriteLogcat("Initializing sub card ...", 0);
                Thread.Sleep(300);
                result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                if (result != ApduHelper.STATUS_SUCCESS)
                {
                    Thread.Sleep(300);
                    if (this.OnMakeMotherCard2() > 0)
                    {
                        this.WriteLogcat("Failed to init sub card !", 1);
                        ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                        return;
                    }
                    Thread.Sleep(300);
                    if (this.OnInitSam2(true) > 0)
                    {
                        return;
                    }
                }
                Thread.Sleep(300);
                // OnMakeSam already beeps and logs on failure, so this just returns. On success
                // the extra beep and the success line below follow OnMakeSam's own.
                if (this.OnMakeSam(mUserKey, true) > 0)
                {
                    return;
                }

                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                this.WriteLogcat("Init sub card successful！", 0);
            }
            finally
            {
                lock (mLockObject)
                {
                    this.mIsInitSubCard = false;
                }
            }
        }

        /// <summary>
        /// Start/stop toggle for AutoThreadForUser, mirroring the sub-card auto button. A second
        /// click clears mIsAutoWriteUserCard, and the thread's finally restores the button through
        /// AutoThreadGotoFinish(2).
        /// </summary>
        private void mBtnInitUserAuto_MouseDown(object sender, MouseEventArgs e)
        {
            if (!mIsConnectedDeviceAuto)
            {
                MessageBox.Show("Device is not connected, please connect device！");
                return;
            }

            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("Is issuing, please wait ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("Recycling card，please wait ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("Initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("Auto initializing sub card，please wait ...");
                    return;
                }
            }

            lock (mLockObject)
            {
                if (!this.mIsAutoWriteUserCard)
                {
                    if (this.mTextUserKeyAuto.Text.Trim().Equals(""))
                    {
                        MyMessageBox.ShowWarning("Please enter a user key！");
                        return;
                    }

                    if (this.mTextUserKeyAuto.Text.Trim().Length != 2 * 16)
                    {
                        MyMessageBox.ShowWarning("Please enter a 16 bytes user key！");
                        return;
                    }
                    mDispersionFactorKey = new byte[8];
                    try
                    {
                        String[] keyArray = Util.StringToStringArray(this.mTextUserKeyAuto.Text.Trim(), 2);
                        mUserKey = Util.StringArrayToByteArray(keyArray, keyArray.Length);
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.ShowError("Input error, please enter hexadecimal number！");
                        return;
                    }

                    // The flag is set while the lock is still held, before the thread starts, so a
                    // concurrent click takes the stop branch and cannot start a second loop.
                    this.mIsAutoWriteUserCard = true;
                    this.mBtnInitUserAuto.Text = "Stop";
                    this.mBtnInitUserAuto.ForeColor = Color.Red;
                    Thread thread = new Thread(new ThreadStart(this.AutoThreadForUser));
                    thread.Start();
                }
                else
                {
                    this.mIsAutoWriteUserCard = false;
                }
            }
        }

        /// <summary>
        /// Detects one Type A card and copies its 4-byte serial into num. It runs reset,
        /// request-all (one retry after 10 ms), level-1 anticollision, select and halt. Returns
        /// false on a null num or any failed step. num must hold at least 4 bytes.
        /// </summary>
        private bool GetUserCardNumber(byte[] num)
        {
            if (num == null)
            {
                return false;
            }

            byte status = 0;
            byte[] types = new byte[2];
            byte[] serialnr = new byte[4];

            // The field reset before each detection lets a card that was halted by the previous
            // call answer the request again.
            ApduHelper.PiccReset(10, 100);

            // REQALL is used so that cards halted earlier can still answer.
            status = ApduHelper.PiccRequest(ApduHelper.ISO14443_3A_REQALL, ref types[0]);
            if (status != ApduHelper.STATUS_SUCCESS)
            {
                Thread.Sleep(10);
                status = ApduHelper.PiccRequest(ApduHelper.ISO14443_3A_REQALL, ref types[0]);
                if (status != ApduHelper.STATUS_SUCCESS)
                {
                    return false;
                }
            }

            // Only cascade level 1 is run, so the serial is always the first 4 bytes the card
            // returns at that level.
            status = ApduHelper.PiccAnticoll(0, ApduHelper.SELECT_LEVEL_1, 0, ref serialnr[0]);
            if (status != ApduHelper.STATUS_SUCCESS)
            {
                return false;
            }

            byte sak = 0;
            status = ApduHelper.PiccSelect(ApduHelper.SELECT_LEVEL_1, ref serialnr[0], ref sak);
            if (status != ApduHelper.STATUS_SUCCESS)
            {
                return false;
            }

            // A failed halt also counts as no card, even though the serial was already read.
            status = ApduHelper.PiccHaltA();
            if (status != ApduHelper.STATUS_SUCCESS)
            {
                return false;
            }

            // num is only written on full success, so a failed call leaves the caller's previous
            // serial in place.
            System.Array.Copy(serialnr, 0, num, 0, 4);

            return true;
        }

        /// <summary>
        /// Auto user-card loop. Each pass detects a card and skips it if it is the card just
        /// written. It re-keys the sub card to the factory key, verifies the marker, re-keys to
        /// mUserKey, initializes the user card and writes a new marker. The flag is polled between
        /// stages; `return` and `break` both leave through finally, which resets the button and
        /// flag.
        /// </summary>
        private void AutoThreadForUser()
        {
            string sendStr = null;
            uint result = 0;
            int tryCount = 0;
            byte[] num = new byte[4];
            bool isCompleteUserCardNumber = false;
            byte[] tmpKey = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF
                                    , 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

            this.WriteLogcat("Enter auto init user card mode ...", 0);
            try
            {
                while (true)
                {
                    // Every stage boundary re-checks the flag under the lock, so Stop or closing
                    // the form takes effect before the next card command.
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard)
                        {
                            return;
                        }
                    }

                    isCompleteUserCardNumber = false;
                    // Counts matching bytes against the last written serial. i reaches 4 only when
                    // all four match, which marks the card as already done in this session.
                    if (GetUserCardNumber(num))
                    {
                        int i;
                        for (i = 0; i < 4; i++)
                        {
                            if (num[i] != mCompleteUserCardNumber[i])
                            {
                                isCompleteUserCardNumber = false;
                                break;
                            }
                        }
                        if (i == 4)
                        {
                            isCompleteUserCardNumber = true;
                        }
                    }
                    else
                    {
                        // No card: failure beep and a red status counting attempts from 1. It then
                        // waits about 1 s in 100 ms slices so that Stop stays responsive.
                        ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                        sendStr = "No user card detected, Please put user card " + " times " + (tryCount + 1) + "s!";
                        WriteLogcat(sendStr, 1);

                        for (int j = 0; j < 10; j++)
                        {
                            lock (mLockObject)
                            {
                                if (!mIsAutoWriteUserCard)
                                {
                                    return;
                                }
                            }

                            Thread.Sleep(100);
                        }

                        // Eight consecutive misses (about 8 s) end the loop with a modal message.
                        // The count resets after a finished card or a repeated card.
                        tryCount++;
                        if (tryCount >= 8)
                        {
                            ShowMessage(0, "No excessive number of user cards detected to prevent the mother card from being damaged， Please remove and insert the mother card once and reconnect it.");
                            break;
                        }

                        continue;
                    }

                    // The same card is still on the reader, so the loop asks for a new one and
                    // waits about 1.5 s before detecting again.
                    if (isCompleteUserCardNumber)
                    {
                        WriteLogcat("Please replcae the card !", 0);

                        for (int k = 0; k < 15; k++)
                        {
                            lock (mLockObject)
                            {
                                if (!mIsAutoWriteUserCard)
                                {
                                    return;
                                }
                            }

                            Thread.Sleep(100);
                        }

                        tryCount = 0;

                        continue;
                    }

                    WriteLogcat("Is issuing, please wait ..", 0);
                    // InitSam gets one retry after 300 ms. A second failure ends the loop with a
                    // red status.
                    result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                    if (result != ApduHelper.STATUS_SUCCESS)
                    {
                        Thread.Sleep(300);
                        result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                        if (result != ApduHelper.STATUS_SUCCESS)
                        {
                            this.WriteLogcat("Initialization of sub-SIM card failed !", 1);
                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                            break;
                        }
                    }
                    Thread.Sleep(300);


                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard)
                        {
                            return;
                        }
                    }
                    // `&&` gives a silent retry: the second OnMakeSam runs only if the first
                    // failed, and the loop ends only if both fail.
                    if (this.OnMakeSam(mFactoryDefaultKey, false) > 0 && this.OnMakeSam(mFactoryDefaultKey, false) > 0)
                    {
                        break;
                    }
                    Thread.Sleep(300);


                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard)
                        {
                            return;
                        }
                    }
                    // The card must carry a valid marker readable under the factory key. Otherwise
                    // CheckThisCardIsIssue has already reported the problem and the thread ends.
                    if (CheckThisCardIsIssue(num) > 0)
                    {
                        return;
                    }


                    WriteLogcat("Is issuing, please wait ... .", 0);
                    Thread.Sleep(300);
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard)
                        {
                            return;
                        }
                    }

                    // InitSam runs again before re-keying to mUserKey, with the same single retry.
                    result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                    if (result != ApduHelper.STATUS_SUCCESS)
                    {
                        Thread.Sleep(300);
                        result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                        if (result != ApduHelper.STATUS_SUCCESS)
                        {
                            this.WriteLogcat("Initialization of sub-SIM card failed !", 1);
                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                            break;
                        }
                    }
                    Thread.Sleep(300);

                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard)
                        {
                            return;
                        }
                    }
                    // Silent first try, then an audible second try, and the loop ends if both
                    // fail.
                    if (this.OnMakeSam(mUserKey, false) > 0 && this.OnMakeSam(mUserKey, true) > 0)
                    {
                        break;
                    }

                    WriteLogcat("Is issuing, please wait ... ...", 0);
                    Thread.Sleep(300);

                    // InitUserCard with the 0xFF buffer gets one immediate retry. A second failure
                    // ends the loop.
                    result = ApduHelper.InitUserCard(m_Source_SAM, m_Target_SAM, ref tmpKey[0]);
                    if (result != ApduHelper.STATUS_SUCCESS)
                    {
                        result = ApduHelper.InitUserCard(m_Source_SAM, m_Target_SAM, ref tmpKey[0]);
                        if (result != ApduHelper.STATUS_SUCCESS)
                        {
                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                            this.WriteLogcat("Initialization of user card failed !", 1);
                            break;
                        }
                    }
                    Thread.Sleep(300);


                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard)
                        {
                            return;
                        }
                    }

                    WriteLogcat("Is issuing, please wait ..", 0);
                    // OnMakeUserCard reports its own failure, and a failure ends the thread.
                    if (!this.OnMakeUserCard())
                    {
                        return;
                    }

                    // A successful card resets the no-card counter, so the 8-miss limit counts
                    // misses since the last card.
                    tryCount = 0;

                    WriteLogcat("Please replcae the card !", 0);

                    // Recording the serial makes the next pass wait instead of rewriting the same
                    // card. The 1.5 s pause then gives time to swap cards.
                    Array.Copy(num, 0, mCompleteUserCardNumber, 0, 4);

                    for (int x = 0; x < 15; x++)
                    {
                        Thread.Sleep(100);

                        lock (mLockObject)
                        {
                            if (!mIsAutoWriteUserCard)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other workers, this loop catches exceptions and shows their message
                // before finally runs.
                this.ShowMessage(0, ex.Message);
            }
            finally
            {
                // Cleared without the lock. The thread is the flag's only remaining reader, and
                // the next button click sees false and starts a new loop.
                this.mIsAutoWriteUserCard = false;
                this.WriteLogcat("Exit auto init user card mode ...", 0);

                AutoThreadGotoFinish(2);
            }
        }

        /// <summary>
        /// Restores an auto button after its loop ends. Command 1 restores the sub-card button and
        /// command 2 the user-card button. It skips the Invoke while the form is closing and
        /// swallows exceptions.
        /// </summary>
        private void AutoThreadGotoFinish(int threadCmd)
        {
            try
            {
                if (InvokeRequired)
                {
                    lock (mLockObject)
                    {
                        if (mIsClosing)
                        {
                            return;
                        }
                    }

                    AutoThreadGotoFinishDelegate dele = new AutoThreadGotoFinishDelegate(AutoThreadGotoFinish);
                    Invoke(dele, new object[] { threadCmd });
                }
                else
                {
                    switch (threadCmd)
                    {
                        case 1:
                            {
                                this.mBtnInitSamAuto.Text = "2. Auto init sub card";
                                this.mBtnInitSamAuto.ForeColor = Color.DimGray;
                                break;
                            }
                        case 2:
                            {
                                this.mBtnInitUserAuto.Text = "3. Auto init user card";
                                this.mBtnInitUserAuto.ForeColor = Color.DimGray;
                                break;
                            }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Auto-loop mother-card recovery: two MakeMotherCard attempts with a 0xFF buffer, 300 ms
        /// apart. Returns 0 or 1 and does no signalling, so AutoThread decides what to report.
        /// </summary>
        private int OnMakeMotherCard2ForAuto()
        {
            uint result = 0;
            byte[] deviceKey = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

            result = ApduHelper.MakeMotherCard(ref deviceKey[0]);
            if (result == ApduHelper.STATUS_SUCCESS)
            {
                return 0;
            }

            Thread.Sleep(300);
            result = ApduHelper.MakeMotherCard(ref deviceKey[0]);
            if (result == ApduHelper.STATUS_SUCCESS)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Single InitSam with the success or failure beep, returning 0 or 1. AutoThread reads a 1
        /// here as no sub card being present.
        /// </summary>
        private int OnInitSam2ForAuto()
        {
            uint result = 0;
            result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
            if (result == ApduHelper.STATUS_SUCCESS)
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                return 0;
            }

            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
            return 1;
        }

        /// <summary>
        /// Auto-loop variant of OnMakeSam. It takes both key inputs from fields:
        /// mDispersionFactorKey fills the first 8 of the 32 factor bytes and mUserKey the 16 key
        /// bytes. A null field leaves the default buffer bytes.
        /// </summary>
        private int OnMakeSamForAuto()
        {
            uint result = 0;
            byte[] subKey = new byte[]{ 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF
                                   , 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF};
            byte[] factorKey = new byte[32];

            // mDispersionFactorKey must hold at least 8 bytes and mUserKey at least 16, or
            // Array.Copy throws. The auto buttons allocate exactly 8, and a 32-character key gives
            // the 16.
            if (mDispersionFactorKey != null)
            {
                Array.Copy(mDispersionFactorKey, 0, factorKey, 0, 8);
            }

            if (mUserKey != null)
            {
                Array.Copy(mUserKey, 0, subKey, 0, 16);
            }

            result = ApduHelper.MakeSam(m_Source_SAM, m_Target_SAM, ref subKey[0], ref factorKey[0], 48, 0, 48);
            if (result == ApduHelper.STATUS_SUCCESS)
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                return 0;
            }

            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
            return 1;
        }

        /// <summary>
        /// Auto sub-card loop. Each pass tries InitSam; if that fails it re-makes the mother card
        /// and checks for a sub card, counting retries. It then makes the sub card with the field
        /// keys and waits about 2.5 s for a card swap. It has no catch; finally always logs the
        /// exit, clears the flag and restores the button.
        /// </summary>
        private void AutoThread()
        {
            int connectTryCount = 0;
            string sendStr = null;
            uint result = 0;
            uint tryCount = 0;

            this.WriteLogcat("Enter auto init sub card mode...", 0);
            try
            {
                while (true)
                {
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteSubCard)
                        {
                            return;
                        }
                    }

                    // A direct InitSam success skips the recovery branch and goes straight to
                    // making the card.
                    result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                    if (result == ApduHelper.STATUS_SUCCESS)
                    {
                        ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                    }
                    else
                    {
                        Thread.Sleep(300);
                        lock (mLockObject)
                        {
                            if (!mIsAutoWriteSubCard)
                            {
                                return;
                            }
                        }

                        // Mother-card failures loop back to InitSam. connectTryCount goes 0→6 over
                        // six retries, so the seventh consecutive failure shows the message and
                        // ends the loop.
                        if (this.OnMakeMotherCard2ForAuto() > 0)
                        {
                            if (connectTryCount <= 5)
                            {
                                connectTryCount++;
                                continue;
                            }

                            ShowMessage(0, "Failed to connect the mother card. Please insert and remove the mother card once and reconnect it.");
                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                            return;
                        }
                        // The counter resets after any successful mother-card pass, so the limit
                        // counts consecutive failures only.
                        connectTryCount = 0;

                        Thread.Sleep(300);
                        lock (mLockObject)
                        {
                            if (!mIsAutoWriteSubCard)
                            {
                                return;
                            }
                        }

                        // A 1 here is reported as no sub card. The loop waits about 1 s, then
                        // retries from the top; the eighth consecutive miss ends it.
                        result = (uint)this.OnInitSam2ForAuto();
                        if (result == 1)
                        {
                            sendStr = "No sub card detected, Please put sub card " + " times " + (tryCount + 1) + " s !";
                            WriteLogcat(sendStr, 1);

                            for (int i = 0; i < 10; i++)
                            {
                                Thread.Sleep(100);
                                lock (mLockObject)
                                {
                                    if (!mIsAutoWriteSubCard)
                                    {
                                        return;
                                    }
                                }
                            }

                            tryCount++;
                            if (tryCount >= 8)
                            {
                                ShowMessage(0, "No excessive number of sub cards detected to prevent the mother card from being damaged，Please remove and insert the mother card once and reconnect it.");
                                return;
                            }

                            continue;
                        }
                    }

                    Thread.Sleep(300);
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteSubCard)
                        {
                            return;
                        }
                    }

                    // Any failure to make the sub card ends the loop, with no retry. Success
                    // resets the no-card counter.
                    result = (uint)this.OnMakeSamForAuto();
                    if (result == 0)
                    {
                        sendStr = "Make card successfully, replace the card！";
                        tryCount = 0;
                        WriteLogcat(sendStr, 0);
                    }
                    else
                    {
                        sendStr = "Failed to make sub card！";
                        WriteLogcat(sendStr, 1);
                        return;
                    }

                    // 25 × 100 ms gives about 2.5 s to swap in the next sub card, polling the flag
                    // every slice.
                    for (int t = 0; t < 25; t++)
                    {
                        Thread.Sleep(100);
                        lock (mLockObject)
                        {
                            if (!mIsAutoWriteSubCard)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit, including Stop, the retry limits and failures. The flag is
                // cleared here in case the loop ended on its own.
                this.WriteLogcat("Exit auto init sub card mode...", 0);
                this.mIsAutoWriteSubCard = false;
                AutoThreadGotoFinish(1);
            }
        }

        #endregion

        #region about
        /// <summary>
        /// Lazily created About popup, reused after the first access.
        /// </summary>
        public AboutForm _faceForm;
        public AboutForm FaceForm
        {
            get
            {
                if (_faceForm == null)
                {
                    _faceForm = new AboutForm();
                }
                return _faceForm;
            }
        }

        /// <summary>
        /// A left click shows the popup above the label, horizontally offset 280 px from the
        /// label's left edge and centred on that point, with a 6 px gap. The form converts the
        /// point to screen coordinates.
        /// </summary>
        private void mLabAbout_MouseDown(object sender, MouseEventArgs e)
        {
            this.mLabAbout.ForeColor = Color.FromArgb(5, 116, 226);
            if (e.Button == MouseButtons.Left)
            {
                Point p = this.PointToScreen(new Point(this.mLabAbout.Left + 280 - FaceForm.Width / 2, this.mLabAbout.Top - this.FaceForm.Height - 6));
                this.FaceForm.Show(p.X, p.Y, this.mLabAbout.Height);
            }
        }

        private void mLabAbout_MouseEnter(object sender, EventArgs e)
        {
            this.mLabAbout.ForeColor = Color.FromArgb(133, 192, 251);
            // A new underlined Font is created on each enter. MouseLeave disposes it, so enter and
            // leave must stay paired.
            this.mLabAbout.Font = new Font(this.mLabAbout.Font, FontStyle.Underline);
        }

        private void mLabAbout_MouseLeave(object sender, EventArgs e)
        {
            // ResetFont restores the inherited font. The underlined font is disposed only if it
            // differs from the one now in use, so an inherited font is never disposed.
            this.mLabAbout.ForeColor = Color.Gray;
            Font font = this.mLabAbout.Font;
            this.mLabAbout.ResetFont();
            if (font != this.mLabAbout.Font)
            {
                font.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Under the lock it stops both auto loops and marks the form closing, so workers stop
        /// calling Invoke on it. The manual, recycle and one-shot workers are not told to stop.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            lock (mLockObject)
            {
                mIsAutoWriteSubCard = false;
                mIsAutoWriteUserCard = false;
                mIsClosing = true;
            }
            // A short pause gives the auto loops, which poll their flags every 100 ms, a chance to
            // see the change before the form goes away.
            Thread.Sleep(100);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The title and header label both come from the resource string, replacing the
            // designer text.
            this.Text = Properties.Resources.mStrName;
            this.mLabTitle.Text = Properties.Resources.mStrName;

            // Starts in issue mode, with the issue buttons visible and recycle hidden. Only the
            // auto sub-card button is enabled, matching the designer's checked mRBtnInitSubCard.
            this.mRBtnIssueCard.Checked = true;
            this.mRBtnRecoverCard.Checked = false;
            this.mBtnInitSamAuto.Enabled = true;
            this.mBtnInitUserAuto.Enabled = false;
            this.mBtnInitSubCard1.Enabled = false;

            this.ShowWindows(true);
            this.mTextUserKey.Text = "";
        }

        /// <summary>
        /// Shared Click handler for both mode radio buttons. It clears the key box and switches
        /// button visibility and the hint text by whether issue mode is checked, so the recycle key
        /// is never pre-filled from the issue key.
        /// </summary>
        private void mRBtnIssueCard_Click(object sender, EventArgs e)
        {
            this.mTextUserKey.Text = "";
            if (mRBtnIssueCard.Checked)
            {
                this.ShowWindows(true);
                mTextUserKey.WaterText = "Please enter a 16-byte user key";
            }
            else
            {
                this.ShowWindows(false);
                mTextUserKey.WaterText = "Please enter a 16-byte old user key";
            }
        }

        /// <summary>
        /// The issue pair and the recycle button are always shown inversely, so only one mode's
        /// actions are visible.
        /// </summary>
        private void ShowWindows(bool isShow)
        {
            this.mBtnInitDevice.Visible = isShow;
            this.mBtnInitSam.Visible = isShow;
            this.mBtnRecoverCard.Visible = !isShow;
        }

        /// <summary>
        /// Recycle button. It validates a 32-character old key into mOldUserKey, brings up the
        /// reader and loads the configuration itself without checking the connected flags, then
        /// starts RecoveryUserCardThread.
        /// </summary>
        private void mBtnRecoverCard_MouseUp(object sender, MouseEventArgs e)
        {
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("Is issuing, please wait ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("Recycling card，please wait ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("Initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("Auto initializing sub card，please wait ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("Auto initializing user card，please wait ...");
                    return;
                }
            }

            // Unlike the issue handler, only the length is checked. Empty text fails the same
            // test.
            if (this.mTextUserKey.Text.Trim().Length != 2 * 16)
            {
                MyMessageBox.ShowWarning("Please enter a 16-byte old user card key！");
                return;
            }

            try
            {
                byte[] keyb = Util.HexStringToByteArray(this.mTextUserKey.Text.Trim());
                // Copies the parsed bytes over the 16-byte old-key buffer. An exception from
                // parsing or copying is reported as non-hex input.
                Array.Copy(keyb, 0, mOldUserKey, 0, keyb.Length);
            }
            catch (Exception ex)
            {
                MyMessageBox.ShowWarning("Key input error, please enter hexadecimal number！");
                return;
            }


            // Same bring-up as the connect buttons, but no mother-card step and no connected
            // flags. The worker re-makes the mother card itself.
            ApduHelper.MUR200Init();
            ApduHelper.MUR200Open(0);
            ApduHelper.PcdConfig(ApduHelper.ISO14443_TYPEA);
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes("CpuCardConfig.xml");
            uint result = ApduHelper.Load_XML_ConfigFile(ref bytes[0]);
            if (result == 0)
            {
                MyMessageBox.ShowError("Profile not found ！");
                return;
            }

            // Set before the thread starts, so repeated clicks are refused at once. The worker's
            // finally clears it.
            this.mIsRecovery = true;
            Thread thread = new Thread(new ThreadStart(this.RecoveryUserCardThread));
            thread.Start();
        }

        /// <summary>
        /// Recycle worker. It detects the card, re-makes the mother card, initializes the sub card,
        /// and keys it with mOldUserKey to verify the marker. It then keys it with
        /// mFactoryDefaultKey, initializes the user card with 0xFF, and writes a fresh marker,
        /// leaving the card readable under the factory key as issuing requires.
        /// </summary>
        private void RecoveryUserCardThread()
        {
            lock (mLockObject)
            {
                mIsRecovery = true;
            }

            try
            {
                WriteLogcat("Recycling card, please wait ...", 0);

                byte[] num = new byte[4];
                if (!GetUserCardNumber(num))
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                    ShowMessage(0, "User card not found, please place user card!");
                    return;
                }

                uint result = 0;
                byte[] bytes = new byte[]{ 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF
                                            , 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

                // The mother card is always re-made here, because this path can run without either
                // connect button.
                if (OnMakeMotherCard2() > 0)
                {
                    this.WriteLogcat("Connection device failed !", 1);
                    return;
                }
                Thread.Sleep(300);

                // Two silent InitSam tries. Each failure still shows OnInitSam2's message box.
                if (OnInitSam2(false) > 0)
                {
                    if (OnInitSam2(false) > 0)
                    {
                        return;
                    }
                }
                Thread.Sleep(300);


                // Silent try, then an audible one. The card can only be verified if the sub card
                // holds the key the card was issued under.
                if (this.OnMakeSam(mOldUserKey, false) > 0)
                {
                    if (this.OnMakeSam(mOldUserKey, true) > 0)
                    {
                        return;
                    }
                }

                WriteLogcat("Recycling card, please wait ... .", 0);

                Thread.Sleep(300);
                // A card whose marker does not decrypt under the old key is not recycled, and
                // nothing is rewritten.
                if (this.CheckThisCardIsIssue(num) > 0)
                {
                    return;
                }
                Thread.Sleep(300);

                // InitSam runs again before re-keying to the factory key, with one immediate
                // retry.
                result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                if (result != ApduHelper.STATUS_SUCCESS)
                {
                    result = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                    if (result != ApduHelper.STATUS_SUCCESS)
                    {
                        ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                        this.WriteLogcat("Initialization of the sub card failed！", 1);
                        return;
                    }
                }

                this.WriteLogcat("Recycling card, please wait ... ...", 0);

                Thread.Sleep(300);
                // After this the sub card holds mFactoryDefaultKey, so the marker written below
                // can be verified by the issue flows' factory-key check.
                if (this.OnMakeSam(mFactoryDefaultKey, false) > 0)
                {
                    if (this.OnMakeSam(mFactoryDefaultKey, true) > 0)
                    {
                        return;
                    }
                }

                Thread.Sleep(300);
                // Same 0xFF buffer and single retry as the issue flows.
                result = ApduHelper.InitUserCard(m_Source_SAM, m_Target_SAM, ref bytes[0]);
                if (result != ApduHelper.STATUS_SUCCESS)
                {
                    result = ApduHelper.InitUserCard(m_Source_SAM, m_Target_SAM, ref bytes[0]);
                    if (result != ApduHelper.STATUS_SUCCESS)
                    {
                        ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                        this.WriteLogcat("Initialization of user card failed !", 1);
                        return;
                    }
                }
                Thread.Sleep(300);

                // Writes a new marker and the next mUid. OnMakeUserCard beeps and logs its own
                // result.
                OnMakeUserCard();
            }
            finally
            {
                lock (mLockObject)
                {
                    mIsRecovery = false;
                }
            }
        }

        #region 处理初始化子卡 点击事件
        /// <summary>
        /// Shared Click handler for the two auto-mode radio buttons. Sub-card mode enables only the
        /// auto sub-card button; user-card mode enables the auto user-card and one-shot sub-card
        /// buttons. Only one auto mode's buttons can be clicked at a time.
        /// </summary>
        private void mRBtnInitSubCard_Click(object sender, EventArgs e)
        {
            if (this.mRBtnInitSubCard.Checked)
            {
                this.mBtnInitSamAuto.Enabled = true;
                this.mBtnInitUserAuto.Enabled = false;
                this.mBtnInitSubCard1.Enabled = false;
            }
            else
            {
                this.mBtnInitSamAuto.Enabled = false;
                this.mBtnInitUserAuto.Enabled = true;
                this.mBtnInitSubCard1.Enabled = true;
            }
        }
        #endregion
    }
}

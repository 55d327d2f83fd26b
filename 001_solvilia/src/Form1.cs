/*
 * Provisions contactless cards through a native reader helper: it connects a mother card, re-keys
 * a sub card held in a SAM slot, and initializes user cards stamped with a serial number and a
 * 3DES-encrypted tag. The manual tab has three actions: connect, a one-shot issue of one user card
 * (HandleThread), and recovery of a user card back to the factory key (RecoveryUserCardThread).
 * The automatic tab starts background loops that repeat sub-card or user-card issuing until the
 * same button is pressed again. Handlers and worker threads share busy and run flags under
 * mLockObject: a new job is refused while another flag is set, and clearing a run flag is how a
 * loop is told to stop. Workers report through WriteLogcat and ShowMessage, which marshal onto the
 * UI thread and skip that step once the form is closing. A timer clears the status line a few
 * seconds after each message.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using CCWin;
using System.Threading;
using System.Timers;

namespace solvilia
{
    public partial class Form1 : CCWin.CCSkinMain
    {
        /// <summary>
        /// Every InitSam, MakeSam, MakeUserCard, ReadUserCard and InitUserCard call in this form
        /// passes this slot pair, so changing either value retargets all of those operations.
        /// </summary>
        byte m_Source_SAM = 1;
        byte m_Target_SAM = 2;
        /// <summary>
        /// Guards the busy and run flags and mIsClosing, which UI handlers and worker threads both
        /// read and write.
        /// </summary>
        object mLockObject = new object();
        /// <summary>
        /// Set by either connect button; the manual sub-card button refuses to start until it is
        /// true.
        /// </summary>
        bool mIsConnectedDevice;
        /// <summary>
        /// Chooses the branch HandleThread runs. It is set just before that thread starts, and 1 is
        /// the only case handled.
        /// </summary>
        int mHandleThreadStep;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler reaches the
        /// label only through ClearLogcat's Invoke path.
        /// </summary>
        System.Timers.Timer mTimer2 = new System.Timers.Timer();

        /// <summary>
        /// Delegate types that the marshalling helpers below use to re-invoke themselves on the UI
        /// thread.
        /// </summary>
        private delegate void AutoThreadGotoFinishDelegate(int threadCmd);
        private delegate void DelegateWriteLogcat(string logcat, int flag);
        private delegate void ClearLogcatDelegate();
        private delegate void DelegateShowMessage(int msgWhat, string msg);
        /// <summary>
        /// Loaded into the sub card when a card is checked against, or reset to, the factory state.
        /// OnMakeSam copies 16 bytes from it, so it must hold at least 16.
        /// </summary>
        byte[] mFactoryDefaultKey = Util.ASCStringToByteArray("FACTORY-KEY-0000");
        /// <summary>
        /// Filled by the recover button from the key box. Array.Copy throws if the parse yields
        /// more than 16 bytes, and the catch there turns that into the input warning.
        /// </summary>
        byte[] mOldUserKey = new byte[16];
        /// <summary>
        /// Set to a fixed 8-byte value by the automatic buttons. OnMakeSamForAuto uses it as the
        /// first 8 bytes of the dispersion factor and uses built-in bytes while it is null.
        /// </summary>
        byte[] mDispersionFactorKey;
        /// <summary>
        /// Serial written into bytes 16–23 of each user card by OnMakeUserCard. It is incremented
        /// only after a successful write and lives only in memory, so every run starts again from
        /// this initial value.
        /// </summary>
        ulong mUid = 1234567890;
        /// <summary>
        /// Set under the lock in FormClosing. The marshalling helpers check it so worker threads
        /// stop calling Invoke on a form that is closing.
        /// </summary>
        bool mIsClosing = false;
        /// <summary>
        /// Busy flag for the manual issue run in HandleThread.
        /// </summary>
        bool mIsRunning = false;
        /// <summary>
        /// Busy flag for RecoveryUserCardThread.
        /// </summary>
        bool mIsRecovery = false;
        /// <summary>
        /// Set only by the automatic connect button; all three automatic action buttons require it.
        /// </summary>
        bool mIsConnectedDeviceAuto = false;
        /// <summary>
        /// Busy flag for the single sub-card run in InitSubCardThread.
        /// </summary>
        bool mIsInitSubCard = false;
        /// <summary>
        /// Run flag for AutoThreadForUser. Its button sets and clears it, FormClosing clears it,
        /// and the loop clears it on exit. The loop polls it between steps.
        /// </summary>
        bool mIsAutoWriteUserCard = false;
        /// <summary>
        /// Run flag for AutoThread, with the same life cycle as mIsAutoWriteUserCard.
        /// </summary>
        bool mIsAutoWriteSubCard = false;
        /// <summary>
        /// UID of the last card issued in automatic user mode. Each pass compares the detected card
        /// with it, so a card still left on the reader is not issued twice.
        /// </summary>
        byte[] mCompleteUserCardNumber = new byte[4];
        /// <summary>
        /// 16-byte key parsed from whichever key box was used last. The manual issue, single
        /// sub-card and both batch paths share it.
        /// </summary>
        byte[] mUserKey;
        /// <summary>
        /// Created lazily by FaceForm and reused after that.
        /// </summary>
        public AboutForm _faceForm;

        public Form1()
        {
            InitializeComponent();
            // Each WriteLogcat restarts this timer, so a status message stays up for 3456 ms after
            // the latest write before mTimer2_Tick clears it.
            mTimer2.Interval = 3456;
            mTimer2.Elapsed += new System.Timers.ElapsedEventHandler(mTimer2_Tick);
        }

        /// <summary>
        /// Stops itself before clearing, so the label is cleared once per message and not on every
        /// interval.
        /// </summary>
        void mTimer2_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            mTimer2.Enabled = false;
            mTimer2.Stop();
            ClearLogcat();
        }

        /// <summary>
        /// Can be called from any thread: off the UI thread it re-invokes itself through Invoke,
        /// and on the UI thread it empties the status label.
        /// </summary>
        public void ClearLogcat()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    // Checked before Invoke so that timer and worker threads stop marshalling once
                    // FormClosing has set mIsClosing.
                    lock (mLockObject)
                    {
                        if (mIsClosing) return;
                    }
                    ClearLogcatDelegate d = new ClearLogcatDelegate(ClearLogcat);
                    // Invoke blocks until the UI thread has run the delegate, so the calling
                    // thread waits for the label update.
                    this.Invoke(d, new object[] { });
                    return;
                }
                mLabStatus.Text = "";
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Shows a status line ending in " !": flag 1 paints it red for errors, and any other value
        /// paints it indigo. Off the UI thread it marshals itself the same way ClearLogcat does.
        /// </summary>
        public void WriteLogcat(string logcat, int flag)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    lock (mLockObject)
                    {
                        if (mIsClosing) return;
                    }
                    DelegateWriteLogcat d = new DelegateWriteLogcat(WriteLogcat);
                    this.Invoke(d, new object[] { logcat, flag });
                    return;
                }
                if (flag == 1)
                {
                    mLabStatus.Text = logcat + " !";
                    mLabStatus.ForeColor=System.Drawing.Color.Red;
                }
                else
                {
                    mLabStatus.Text = logcat + " !";
                    mLabStatus.ForeColor=System.Drawing.Color.Indigo;
                }
                // Stopping and starting again resets the countdown, so in a quick series of
                // messages the last one still stays up for the full interval.
                mTimer2.Enabled = false;
                mTimer2.Stop();
                mTimer2.Enabled = true;
                mTimer2.Start();
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Connect button on the automatic tab. It opens the reader the same way as the manual
        /// connect but sets both connected flags and has no pause before the mother-card step. It
        /// refuses while any job flag is set.
        /// </summary>
        private void mBtnInitDeviceAuto_MouseDown(object sender, MouseEventArgs e)
        {
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("正在发卡中，请稍等 ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("正在回收卡片中，请稍等 ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("正在初始化子卡，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("正在批量初始化子卡中，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("正在批量初始化用户卡中，请稍等 ...");
                    return;
                }
            }
            // The reader is opened and set to ISO 14443 Type A before the config file is loaded
            // and before the mother card is contacted.
            ApduHelper.MUR200Init();
            ApduHelper.MUR200Open(0);
            ApduHelper.PcdConfig(ApduHelper.ISO14443_TYPEA);
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] cfg_File = System.Text.Encoding.ASCII.GetBytes("CpuCardConfig.xml");
            // The native call gets a reference to the first byte of the ASCII file name. A return
            // of 0 is reported as a missing config file and leaves both connected flags unset.
            ret = ApduHelper.Load_XML_ConfigFile(ref cfg_File[0]);
            if (ret == 0)
            {
                MyMessageBox.ShowError("未找到配置文件 ！");
                return;
            }

            // Across this form, SetIO with 20, 1, 1 goes with success and SetIO with 8, 1, 3 goes
            // with failure.
            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
            // OnMakeMotherCard reports its own result on the status line. The connected flags
            // below are set whatever that result is, once the config file has loaded.
            OnMakeMotherCard();
            mIsConnectedDevice = true;
            mIsConnectedDeviceAuto = true;
        }

        /// <summary>
        /// Manual connect. It follows the same sequence as the automatic one but sets only
        /// mIsConnectedDevice, so the automatic buttons still report the device as not connected.
        /// </summary>
        private void mBtnInitDevice_MouseUp(object sender, MouseEventArgs e)
        {
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("正在发卡中，请稍等 ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("正在回收卡片中，请稍等 ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("正在初始化子卡，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("正在批量初始化子卡中，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("正在批量初始化用户卡中，请稍等 ...");
                    return;
                }
            }
            ApduHelper.MUR200Init();
            ApduHelper.MUR200Open(0);
            ApduHelper.PcdConfig(ApduHelper.ISO14443_TYPEA);
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] cfg_File = System.Text.Encoding.ASCII.GetBytes("CpuCardConfig.xml");
            ret = ApduHelper.Load_XML_ConfigFile(ref cfg_File[0]);
            if (ret == 0)
            {
                MyMessageBox.ShowError("未找到配置文件 ！");
                return;
            }
            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
            System.Threading.Thread.Sleep(300);
            OnMakeMotherCard();
            mIsConnectedDevice = true;
        }

        /// <summary>
        /// Runs MakeMotherCard with a fixed 16-byte factor and retries once after 300 ms. Success
        /// gives the success signal and a "connected" message; a second failure gives the failure
        /// signal and a red message asking for the mother card to be reinserted.
        /// </summary>
        void OnMakeMotherCard()
        {
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] dispersion_factor = new byte[16] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xaa, 0xbb, 0xcc, 0xdd, 0xee, 0xff };
            ret = ApduHelper.MakeMotherCard(ref dispersion_factor[0]);
            if (ret == ApduHelper.STATUS_SUCCESS)
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                WriteLogcat("连接成功 ！", 0);
                return;
            }
            System.Threading.Thread.Sleep(300);
            ret = ApduHelper.MakeMotherCard(ref dispersion_factor[0]);
            if (ret == ApduHelper.STATUS_SUCCESS)
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                WriteLogcat("连接成功 ！", 0);
            }
            else
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                WriteLogcat("连接母卡失败, 请将母卡插拔一次，重新连接！", 1);
            }
        }

        /// <summary>
        /// Manual issue button. It checks the busy flags, the manual connection and a 32-character
        /// key, parses the key into mUserKey, and then starts HandleThread at step 1.
        /// </summary>
        private void mBtnInitSam_MouseUp(object sender, MouseEventArgs e)
        {
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("正在发卡中，请稍等 ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("正在回收卡片中，请稍等 ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("正在初始化子卡，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("正在批量初始化子卡中，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("正在批量初始化用户卡中，请稍等 ...");
                    return;
                }

            }
            if (!mIsConnectedDevice)
            {
                MyMessageBox.ShowWarning("设备未连接，请链接设备 ！");
                return;
            }

            // Text is trimmed first, so surrounding spaces count neither as input nor toward the
            // 32-character length.
            if (this.mTextUserKey.Text.Trim().Equals(""))
            {
                MyMessageBox.ShowWarning("请输入用户密钥 ！");
                return;
            }

            if (this.mTextUserKey.Text.Trim().Length != 32)
            {
                MyMessageBox.ShowWarning("请输入16字节用户密钥 ！");
                return;
            }

            try
            {
                // The 32 characters are cut into 2-character pieces, 16 in all, and converted to
                // bytes. Any exception during parsing is reported as input that is not
                // hexadecimal.
                string[] keyStrings = Util.StringToStringArray(this.mTextUserKey.Text.Trim(), 2);
                this.mUserKey = Util.StringArrayToByteArray(keyStrings, keyStrings.Length);
            }
            catch
            {
                MyMessageBox.ShowError("输入错误，请输入16进制数 ！");
                return;
            }
            // The flags are set here, before the thread starts, so another click at once sees
            // mIsRunning. HandleThread sets it again under the lock.
            mHandleThreadStep = 1;
            mIsInitSubCard = false;
            mIsRunning = true;
            Thread thread = new Thread(new ThreadStart(HandleThread));
            thread.Start();
            WriteLogcat("开始初始化SAM卡，请稍等 ...", 0);
        }

        /// <summary>
        /// Loads a 16-byte key into the target SAM: the given key, or sixteen 0xFF bytes when key
        /// is null. The dispersion factor is a 32-byte buffer whose first 8 bytes are fixed and the
        /// rest zero. Returns 0 on success and 1 on failure. isBeep decides whether the signal and
        /// status message appear, so silent attempts leave the operator's display unchanged.
        /// </summary>
        uint OnMakeSam(byte[] key, bool isBeep)
        {
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] dispersion_factor = new byte[32];
            byte[] keys = new byte[16] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            if (key != null)
            {
                // Only the first 16 bytes of key are used, and key must have at least that many or
                // Array.Copy throws.
                Array.Copy(key, 0, keys, 0, 16);
            }
            dispersion_factor[0] = 0xa1;
            dispersion_factor[1] = 0xb2;
            dispersion_factor[2] = 0xc3;
            dispersion_factor[3] = 0xd4;
            dispersion_factor[4] = 0xe5;
            dispersion_factor[5] = 0xf6;
            dispersion_factor[6] = 0xa1;
            dispersion_factor[7] = 0xa2;
            ret = ApduHelper.MakeSam(m_Source_SAM, m_Target_SAM, ref keys[0], ref dispersion_factor[0], 48, 0, 48);
            if (ret == ApduHelper.STATUS_SUCCESS)
            {
                if(isBeep)
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                    WriteLogcat("制作子卡成功 ！", 0);
                }
                return 0;
            }
            if (isBeep)
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                WriteLogcat("制作子卡失败 ！", 1);
            }
            return 1;
        }

        /// <summary>
        /// Makes one InitSam attempt and returns 0 or 1. isBeep affects only the sound: the failure
        /// message is written either way.
        /// </summary>
        int OnInitSam2(bool isBeep)
        {
            uint ret = ApduHelper.STATUS_SUCCESS;
            ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
            if (ret == ApduHelper.STATUS_SUCCESS)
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
            WriteLogcat("初始化子SIM卡失败 !", 1);
            return 1;
        }

        /// <summary>
        /// Only msgWhat 0 does anything: it shows a modal box on the UI thread. Because Invoke
        /// blocks, a worker calling this waits until the operator closes the box.
        /// </summary>
        void ShowMessage(int msgWhat, string msg)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    DelegateShowMessage d = new DelegateShowMessage(ShowMessage);
                    this.Invoke(d, new object[] { msgWhat, msg });
                    return;
                }
                switch (msgWhat)
                {
                    case 0: //ShowMessageBox
                        MessageBox.Show(msg);
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Same as OnMakeMotherCard, but with an all-0xFF factor, an immediate retry, and no signal
        /// or message; returns 0 or 1. Callers run it after a failed InitSam and then retry the
        /// sub-card step.
        /// </summary>
        int OnMakeMotherCard2()
        {
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] dispersion_factor = new byte[16] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            ret = ApduHelper.MakeMotherCard(ref dispersion_factor[0]);
            if (ret == ApduHelper.STATUS_SUCCESS)
            {
                return 0;
            }
            ret = ApduHelper.MakeMotherCard(ref dispersion_factor[0]);
            if (ret == ApduHelper.STATUS_SUCCESS)
            {
                return 0;
            }

            return 1;
        }

        private void mBtnInitUserCard_MouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Reads the card's UID and builds a 255-byte buffer. Bytes 0–15 are zero, 16–23 hold mUid,
        /// and from 24 comes "CARDTAG3" encrypted with 3DES under a 16-byte key: the 4 UID bytes
        /// followed by 12 zero bytes. It then writes the buffer with MakeUserCard, retrying once.
        /// Success gives the success signal and increments mUid; no card or a second write failure
        /// returns false.
        /// </summary>
        bool OnMakeUserCard()
        {
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] number = new byte[4];
            if (!this.GetUserCardNumber(number))
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                ShowMessage(0, "未检测到用户卡，请放置用户卡！");
                return false;
            }

            byte[] keys = new byte[255];
            byte[] cardType = Util.ASCStringToByteArray("CARDTAG3");
            byte[] subCardUid=new byte[8] ;
            ulong tempUid = mUid;
            // Packs mUid with the most significant byte first. For example, 0x0102 becomes 00 00
            // 00 00 00 00 01 02.
            for (int iI = 7; iI >= 0; iI--)
            {
                subCardUid[iI] = (byte)(tempUid & 0xFF);
                tempUid >>= 8;
            }

            Array.Clear(keys, 0, 16);
            Array.Copy(subCardUid, 0, keys, 16, 8);

            //3DES 加密
            byte[] keyData = Util.HexStringToByteArray(Util.ByteArrayToHexString(number, 0, 4) + "000000000000000000000000");
            byte[] testEncryptData = TripleDESHelper.TripleDESEncrypt(cardType, keyData);
            // CheckThisCardIsIssue decrypts 8 bytes from this same offset 24 with the same
            // UID-derived key, so the offset and the key layout must stay in step between the two
            // methods.
            Array.Copy(testEncryptData, 0, keys, 24, testEncryptData.Length);

            ret = ApduHelper.MakeUserCard(m_Source_SAM, m_Target_SAM, ref keys[0]);
            if (ret != ApduHelper.STATUS_SUCCESS)
            {
                ret = ApduHelper.MakeUserCard(m_Source_SAM, m_Target_SAM, ref keys[0]);
                if (ret != ApduHelper.STATUS_SUCCESS)
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                    WriteLogcat("制作用户卡失败 !", 1);
                    return false;
                }
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                mUid++;
                WriteLogcat("制作用户卡成功 !", 0);
                return true;
            }
            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
            mUid++;
            WriteLogcat("制作用户卡成功 !", 0);
            return true;
        }

        /// <summary>
        /// Reads the user card's data through the key currently loaded in the sub card, retrying
        /// once. A read failure shows the failure signal and a "no card or wrong key" message and
        /// returns the failing native status. Otherwise it returns 1 when uid is null or when the
        /// bytes at offset 24 do not decrypt to "CARDTAG3" (that case shows an invalid-card box),
        /// and 0 when the tag matches.
        /// </summary>
        uint CheckThisCardIsIssue(byte[] uid)
        {
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] keys = new byte[255];
            ret = ApduHelper.ReadUserCard(m_Source_SAM, m_Target_SAM, ref keys[0]);
            if (ret != ApduHelper.STATUS_SUCCESS)
            {
                ret = ApduHelper.ReadUserCard(m_Source_SAM, m_Target_SAM, ref keys[0]);
                if (ret != ApduHelper.STATUS_SUCCESS)
                {
                    WriteLogcat("读卡失败，请放置用户卡或密钥错误！", 1);

                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                    return ret;
                }
            }
            // A null uid gives no key to decrypt with, so after a successful read it counts as a
            // failed check.
            if (uid == null)
            {
                return 1;
            }

            //3DES 解密
            byte[] keyData = Util.HexStringToByteArray(Util.ByteArrayToHexString(uid, 0, 4) + "000000000000000000000000");
            byte[] testResult = TripleDESHelper.TripleDESDecrypt(Util.GetSubByteArray(keys, 24, 8), keyData);
            if (!("CARDTAG3".Equals(Util.ByteArrayToAsciiString(testResult))))
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                ShowMessage(0, "无效用户卡！");
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Manual issue. It reads the card UID, prepares the sub card and silently loads the
        /// factory key, then checks that the card reads back with its tag. It then prepares the sub
        /// card again, loads the user key, runs InitUserCard, and writes the serial and tag with
        /// OnMakeUserCard. Any failure leaves the switch early.
        /// </summary>
        void HandleThread()
        {
            lock (mLockObject)
            {
                mIsRunning = true;
            }
            
            // Copied into a local so the branch is fixed for the whole run.
            int step = mHandleThreadStep;
            uint ret = 0;
            switch (step)
            {
                case 1:
                    byte[] uid = new byte[4];
                    if (!this.GetUserCardNumber(uid))
                    {
                        ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                        ShowMessage(0, "未检测到用户卡，请放置用户卡！");
                        break;
                    }

                    WriteLogcat("正在校验子卡, 请稍等 ..", 0);
                    // If InitSam fails, the mother card is made again and InitSam is retried once
                    // through OnInitSam2; failure of either ends the run.
                    ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                    if (ret != ApduHelper.STATUS_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(300);
                        if (OnMakeMotherCard2() > 0)
                        {
                            WriteLogcat("初始化子SIM卡失败 !", 1);
                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                            break;
                        }
                        System.Threading.Thread.Sleep(300);
                        if (OnInitSam2(false) > 0)
                        {
                            break;
                        }
                    }
                    System.Threading.Thread.Sleep(300);
                    WriteLogcat("正在校验子卡, 请稍等 ... .", 0);
                    // Silent attempt: if loading the factory key fails, the run ends without a
                    // status message.
                    if (OnMakeSam(mFactoryDefaultKey, false) == 0)
                    {
                        WriteLogcat("正在校验用户卡, 请稍等 ..", 0);
                        // Only a card that reads back with the factory key loaded and carries the
                        // expected tag goes on. On failure CheckThisCardIsIssue has already shown
                        // its own message.
                        ret = CheckThisCardIsIssue(uid);
                        if (ret == 0)
                        {
                            WriteLogcat("正在校验用户卡, 请稍等 ... ...", 0);
                            System.Threading.Thread.Sleep(300);
                            WriteLogcat("正在初始化子卡, 请稍等 ..", 0);
                            ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                            if (ret != ApduHelper.STATUS_SUCCESS)
                            {
                                System.Threading.Thread.Sleep(300);
                                if (OnMakeMotherCard2() > 0)
                                {
                                    WriteLogcat("初始化子SIM卡失败 !", 1);
                                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                                    break;
                                }
                                System.Threading.Thread.Sleep(300);
                                // This time isBeep is true, so a successful retry gives the
                                // success signal, like the else branch below.
                                if (OnInitSam2(true) > 0)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                            }
                            System.Threading.Thread.Sleep(300);
                            WriteLogcat("正在初始化子卡, 请稍等 ... ...", 0);
                            // Loads the operator's key with signal and message; if this fails the
                            // switch simply ends.
                            if (OnMakeSam(mUserKey, true) == 0)
                            {
                                byte[] dispersion_factor = new byte[16] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
                                WriteLogcat("正在初始化用户卡, 请稍等 ...", 0);
                                System.Threading.Thread.Sleep(300);
                                // InitUserCard gets a reference to the start of a block of sixteen
                                // 0xFF bytes.
                                ret = ApduHelper.InitUserCard(m_Source_SAM, m_Target_SAM, ref dispersion_factor[0]);
                                if (ret == ApduHelper.STATUS_SUCCESS)
                                {
                                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                                }else{
                                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                                    WriteLogcat("初始化用户卡失败 !", 1);
                                    break;
                                }
                                System.Threading.Thread.Sleep(300);
                                WriteLogcat("正在初始化用户卡, 请稍等 ... ...", 0);
                                // OnMakeUserCard reads the UID again and reports its own result;
                                // its return value is not used here.
                                OnMakeUserCard();
                                break;
                            }
                        }
                    }
                    break;
            }
            // Every break in the switch lands here, so mIsRunning is cleared on each exit path
            // that does not throw.
            lock (mLockObject)
            {
                mIsRunning = false;
            }
        }

        /// <summary>
        /// Toggles the batch sub-card loop. When idle, it checks the key, sets the fixed dispersion
        /// bytes, parses mUserKey, turns the button into a red stop label, sets the run flag and
        /// starts AutoThread. While the loop runs, a click only clears the flag, and AutoThread
        /// restores the button through AutoThreadGotoFinish(1) when it exits.
        /// </summary>
        private void mBtnInitSamAuto_MouseDown(object sender, MouseEventArgs e){
            // Needs the automatic connect; the manual connect does not set mIsConnectedDeviceAuto.
            if (!mIsConnectedDeviceAuto)
            {
                MyMessageBox.ShowWarning("设备未连接，请链接设备 ！");
                return;
            }
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("正在发卡中，请稍等 ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("正在回收卡片中，请稍等 ...");
                    return;
                }
                // mIsAutoWriteSubCard is not among these checks because a second click on this
                // button must reach the stop branch below.
                if (mIsInitSubCard)
                {
                    MessageBox.Show("正在初始化子卡，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("正在批量初始化用户卡中，请稍等 ...");
                    return;
                }
            }
            lock (mLockObject)
            {
                if (!mIsAutoWriteSubCard)
                {
                    if (this.mTextUserKeyAuto.Text.Trim().Equals(""))
                    {
                        MyMessageBox.ShowWarning("请输入用户密钥 ！");
                        return;
                    }

                    if (this.mTextUserKeyAuto.Text.Trim().Length != 32)
                    {
                        MyMessageBox.ShowWarning("请输入16字节用户密钥 ！");
                        return;
                    }
                    // Assigned before the key is parsed, so it stays set even when parsing then
                    // fails.
                    mDispersionFactorKey = new byte[8] { 0xff, 0x8a, 0x9f, 0xd4, 0xC1, 0xae, 0xed, 0xb6 };
                    try
                    {
                        string[] keyStrings = Util.StringToStringArray(this.mTextUserKeyAuto.Text.Trim(), 2);
                        this.mUserKey = Util.StringArrayToByteArray(keyStrings, keyStrings.Length);
                    }
                    catch
                    {
                        MyMessageBox.ShowError("输入错误，请输入16进制数 ！");
                        return;
                    }
                    mBtnInitSamAuto.Text = "停 止 发 卡";
                    mBtnInitSamAuto.ForeColor = Color.Red;
                    mIsAutoWriteSubCard = true;
                    Thread thread = new Thread(new ThreadStart(AutoThread));
                    thread.Start();
                }
                else
                {
                    // The button text changes back only when AutoThread notices the cleared flag
                    // and exits.
                    mIsAutoWriteSubCard = false;
                }
            }

        }

        /// <summary>
        /// Initializes one sub card with the automatic tab's key: busy and key checks as above,
        /// then InitSubCardThread runs on its own thread.
        /// </summary>
        private void mBtnInitSubCard1_MouseDown(object sender, MouseEventArgs e){
            if (!mIsConnectedDeviceAuto)
            {
                MyMessageBox.ShowWarning("设备未连接，请链接设备 ！");
                return;
            }
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("正在发卡中，请稍等 ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("正在回收卡片中，请稍等 ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("正在初始化子卡，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("正在批量初始化子卡中，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("正在批量初始化用户卡中，请稍等 ...");
                    return;
                }
            }
            if (this.mTextUserKeyAuto.Text.Trim().Equals(""))
            {
                MyMessageBox.ShowWarning("请输入用户密钥 ！");
                return;
            }

            if (this.mTextUserKeyAuto.Text.Trim().Length != 32)
            {
                MyMessageBox.ShowWarning("请输入16字节用户密钥 ！");
                return;
            }

            mDispersionFactorKey = new byte[8] { 0xff, 0x8a, 0x9f, 0xd4, 0xC1, 0xae, 0xed, 0xb6 };
            try
            {
                string[] keyStrings = Util.StringToStringArray(this.mTextUserKeyAuto.Text.Trim(), 2);
                this.mUserKey = Util.StringArrayToByteArray(keyStrings, keyStrings.Length);
            }
            catch
            {
                MyMessageBox.ShowError("输入错误，请输入16进制数 ！");
                return;
            }
            // Set before the thread starts so that a quick second click is refused; the thread
            // sets it again under the lock.
            mIsInitSubCard = true;
            Thread thread = new Thread(new ThreadStart(InitSubCardThread));
            thread.Start();
        }

        /// <summary>
        /// Runs InitSam; if that fails, it makes the mother card again and retries through
        /// OnInitSam2(true). Only when the sub card is ready does it load mUserKey through
        /// OnMakeSam. mIsInitSubCard is cleared at the end on every path.
        /// </summary>
        void InitSubCardThread()
        {
            lock (mLockObject)
            {
                mIsInitSubCard = true;
            }
            WriteLogcat("正在初始化子卡 ...", 0);
            System.Threading.Thread.Sleep(300);
            uint ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
            if (ret != ApduHelper.STATUS_SUCCESS)
            {
                System.Threading.Thread.Sleep(300);
                if (OnMakeMotherCard2() > 0)
                {
                    WriteLogcat("初始化子SIM卡失败 !", 1);
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                }
                else
                {
                    System.Threading.Thread.Sleep(300);
                    // The 0/1 result of OnInitSam2 replaces the native status. If the mother-card
                    // step fails, ret keeps the failed InitSam status and the key step below is
                    // skipped.
                    ret = (uint)OnInitSam2(true);
                }
            }
            if (ret == ApduHelper.STATUS_SUCCESS)
            {
                System.Threading.Thread.Sleep(300);
                if (OnMakeSam(mUserKey, true) == 0)
                {
                    // OnMakeSam(true) has already signalled and written its own message; this line
                    // signals again and its message replaces that one.
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                    WriteLogcat("初始化子卡成功！", 0);
                }
            }
            lock (mLockObject)
            {
                mIsInitSubCard = false;
            }
        }

        /// <summary>
        /// Reads a card's UID with ISO 14443-3 Type A steps: field reset, request-all (retried once
        /// after 10 ms), anticollision, select, and halt. All of them use cascade level 1, so the 4
        /// bytes are the full UID only for single-size UIDs. num is filled only when every step
        /// succeeds; null returns false, and num must have room for at least 4 bytes.
        /// </summary>
        bool GetUserCardNumber(byte[] num)
        {
            if (num == null) return false;
            byte ret = 0;
            byte[] atq = new byte[2];
            byte[] number = new byte[4];
            ApduHelper.PiccReset(10, 100);
            ret = ApduHelper.PiccRequest(ApduHelper.ISO14443_3A_REQALL, ref atq[0]);
            if (ret != ApduHelper.STATUS_SUCCESS)
            {
                System.Threading.Thread.Sleep(10);
                ret = ApduHelper.PiccRequest(ApduHelper.ISO14443_3A_REQALL, ref atq[0]);
                if (ret != ApduHelper.STATUS_SUCCESS) return false;
            }
            ret = ApduHelper.PiccAnticoll(0, ApduHelper.SELECT_LEVEL_1, 0, ref number[0]);
            if (ret != ApduHelper.STATUS_SUCCESS) return false;
            byte sak = 0;
            ret = ApduHelper.PiccSelect(ApduHelper.SELECT_LEVEL_1, ref number[0], ref sak);
            if (ret != ApduHelper.STATUS_SUCCESS) return false;
            ret = ApduHelper.PiccHaltA();
            if (ret != ApduHelper.STATUS_SUCCESS) return false;
            Array.Copy(number, 0, num, 0, 4);
            return true;
        }

        /// <summary>
        /// Batch user-card loop. Each pass reads a UID, waits while no card or the last issued card
        /// is present, and then repeats the manual issue sequence for the new card. In this loop
        /// each InitSam is retried directly, without making the mother card again. After an issue
        /// it remembers the UID and waits 1.5 s. Every exit goes through GT_FINISH, which restores
        /// the button.
        /// </summary>
        void AutoThreadForUser()
        {
            uint ret = 0;
            string errorMsg = null;
            int notFoundCard = 0;
            byte[] uid = new byte[4];
            bool isCompleteUserCard = false;
            // Same sixteen 0xFF bytes that the manual paths pass to InitUserCard.
            byte[] in_data = new byte[16] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };

            WriteLogcat("进入自动批量发卡模式 ...", 0);

            try { 
                while (true)
                {
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard) break;
                    }

                    isCompleteUserCard = false;
                    if (this.GetUserCardNumber(uid))
                    {
                        // iI reaches 4 only when no byte differs, so isCompleteUserCard is true
                        // only for an exact 4-byte match with the last issued card.
                        int iI;
                        for (iI = 0; iI < 4; iI++)
                        {
                            if (uid[iI] != mCompleteUserCardNumber[iI])
                            {
                                isCompleteUserCard = false;
                                break;
                            }
                        }
                        if (iI == 4)
                        {
                            isCompleteUserCard = true;
                        }
                    }
                    else
                    {
                        ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                        errorMsg = "未检测到用户卡, 请放用户卡，";
                        // The count shown is the miss number counting from 1. On the third miss
                        // notFoundCard is 2, so the message shows 3.
                        errorMsg = errorMsg + " 未检测次数 " + (notFoundCard + 1) + "次 !";
                        WriteLogcat(errorMsg, 1);
                        // Waits about 1 s in 100 ms slices and checks the run flag in each, so a
                        // stop click takes effect within one slice.
                        for (int iI = 0; iI < 10; iI++)
                        {
                            lock (mLockObject)
                            {
                                if (!mIsAutoWriteUserCard) goto GT_FINISH;
                            }
                            Thread.Sleep(100);
                        }
                        notFoundCard++;
                        // After 8 misses in a row the loop gives up with a message asking for the
                        // mother card to be reinserted. The count resets after an issue or when
                        // the last issued card is seen again.
                        if (notFoundCard >= 8)
                        {
                            errorMsg = "未检测到用户卡次数过多，请拔插母卡及重新连接！";
                            WriteLogcat(errorMsg, 1);
                            break;
                        }
                        continue;
                    }

                    if (isCompleteUserCard)
                    {
                        WriteLogcat("请替换卡片 !", 0);
                        // The same card is still present: wait 1.5 s in 100 ms slices, then look
                        // again.
                        for (int iI = 0; iI < 15; iI++)
                        {
                            lock (mLockObject)
                            {
                                if (!mIsAutoWriteUserCard) goto GT_FINISH;
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                        notFoundCard = 0;
                        continue;
                    }

                    WriteLogcat("正在发卡中，请稍等 ..", 0);
                    ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                    if (ret != ApduHelper.STATUS_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(300);
                        ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                        if (ret != ApduHelper.STATUS_SUCCESS)
                        {
                            WriteLogcat("初始化子SIM卡失败 !", 1);
                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                            break;
                        }
                    }

                    System.Threading.Thread.Sleep(300);
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard) goto GT_FINISH;
                    }
                    // Short-circuit &&: the second attempt runs only if the first fails, and the
                    // batch ends only when both fail, without any message.
                    if (OnMakeSam(mFactoryDefaultKey, false) > 0 && OnMakeSam(mFactoryDefaultKey, false) > 0)
                        goto GT_FINISH;
                    System.Threading.Thread.Sleep(300);
                    lock (mLockObject)
                    {
                        // break leaves the while and reaches the same GT_FINISH cleanup that goto
                        // does.
                        if (!mIsAutoWriteUserCard) break;
                    }
                    // Any nonzero result ends the whole batch rather than skipping this card.
                    if (CheckThisCardIsIssue(uid) > 0) goto GT_FINISH;

                    WriteLogcat("正在发卡中，请稍等 ... .", 0);

                    System.Threading.Thread.Sleep(300);
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard) goto GT_FINISH;
                    }
                    ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                    if (ret != ApduHelper.STATUS_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(300);
                        ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                        if (ret != ApduHelper.STATUS_SUCCESS)
                        {
                            WriteLogcat("初始化子SIM卡失败 !", 1);
                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                            break;
                        }
                    }

                    System.Threading.Thread.Sleep(300);
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard) goto GT_FINISH;
                    }
                    // The first attempt is silent and the second gives signal and message; the
                    // batch ends only if both fail.
                    if (OnMakeSam(mUserKey, false) > 0 && OnMakeSam(mUserKey, true) > 0)
                        goto GT_FINISH;
                    WriteLogcat("正在发卡中，请稍等 ... ...", 0);

                    System.Threading.Thread.Sleep(300);
                    ret = ApduHelper.InitUserCard(m_Source_SAM, m_Target_SAM, ref in_data[0]);
                    if (ret != ApduHelper.STATUS_SUCCESS)
                    {
                        ret = ApduHelper.InitUserCard(m_Source_SAM, m_Target_SAM, ref in_data[0]);
                        if (ret != ApduHelper.STATUS_SUCCESS)
                        {
                            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                            WriteLogcat("初始化用户卡失败 !", 1);
                            break;
                        }
                    }
                    System.Threading.Thread.Sleep(300);
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteUserCard) goto GT_FINISH;
                    }
                    WriteLogcat("正在发卡中，请稍等 ..", 0);
                    // On success OnMakeUserCard has already incremented mUid. A failure ends the
                    // batch.
                    if (!OnMakeUserCard())
                        break;
                    notFoundCard = 0;
                    WriteLogcat("请替换卡片 ..", 0);
                    // Remembered so that the next pass recognizes this card if it is still on the
                    // reader.
                    Array.Copy(uid, 0, mCompleteUserCardNumber, 0, 4);
                    // 1.5 s wait before the next pass; here each sleep comes before the flag
                    // check.
                    for (int iI = 0; iI < 15; iI++)
                    {
                        System.Threading.Thread.Sleep(100);
                        lock (mLockObject)
                        {
                            if (!mIsAutoWriteUserCard) goto GT_FINISH;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text is shown in a modal box, and control then falls through to
                // GT_FINISH.
                ShowMessage(0, ex.Message);
            }
        // All exits meet here: the run flag is cleared, the exit message is written, and the
        // user-card button is restored.
        GT_FINISH:
            mIsAutoWriteUserCard = false;
            WriteLogcat("退出自动批量发卡模式 ...", 0);
            AutoThreadGotoFinish(2);
        }

        /// <summary>
        /// Restores a batch button after its loop exits: 1 restores the sub-card button and 2 the
        /// user-card button, and other values do nothing. Off the UI thread it marshals itself, and
        /// once the form is closing it does nothing.
        /// </summary>
        void AutoThreadGotoFinish(int threadCmd)
        {
            try{
            if (this.InvokeRequired)
            {
                lock (mLockObject)
                {
                    if (mIsClosing) return;
                }
                AutoThreadGotoFinishDelegate d = new AutoThreadGotoFinishDelegate(AutoThreadGotoFinish);
                this.Invoke(d, new object[] { threadCmd });
                return;
            }
            else
                switch (threadCmd)
                {
                    case 1:
                        mBtnInitSamAuto.Text = "2. 批量初始化子卡";
                        mBtnInitSamAuto.ForeColor = Color.DimGray;
                        break;
                    case 2:
                        mBtnInitUserAuto.Text = "3. 批量初始化用户卡";
                        mBtnInitUserAuto.ForeColor = Color.DimGray;
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception ex)
            { 
            
            }
        }

        /// <summary>
        /// Same as OnMakeMotherCard2, except that it waits 300 ms before the retry.
        /// </summary>
        int OnMakeMotherCard2ForAuto()
        {
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] dispersion_factor = new byte[16] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            ret = ApduHelper.MakeMotherCard(ref dispersion_factor[0]);
            if (ret == ApduHelper.STATUS_SUCCESS)
            {
                return 0;
            }
            System.Threading.Thread.Sleep(300);
            ret = ApduHelper.MakeMotherCard(ref dispersion_factor[0]);
            if (ret == ApduHelper.STATUS_SUCCESS)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Makes one InitSam attempt and signals either outcome without a status message;
        /// AutoThread writes its own text. Returns 0 or 1.
        /// </summary>
        int OnInitSam2ForAuto()
        {
            uint ret = ApduHelper.STATUS_SUCCESS;
            ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
            if (ret == ApduHelper.STATUS_SUCCESS)
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                return 0;
            }
            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
            return 1;
        }

        /// <summary>
        /// Like OnMakeSam, but the key comes from mUserKey (sixteen 0xFF bytes when null) and the
        /// first 8 dispersion bytes come from mDispersionFactorKey (built-in bytes when null). It
        /// signals either outcome, writes no message, and returns 0 or 1.
        /// </summary>
        int OnMakeSamForAuto()
        {
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] dispersion_factor = new byte[32];
            byte[] keys = new byte[16] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            if (mDispersionFactorKey != null)
            {
                Array.Copy(mDispersionFactorKey, 0, dispersion_factor, 0, 8);
            }
            else
            {
                dispersion_factor[0] = 0xa1;
                dispersion_factor[1] = 0xb2;
                dispersion_factor[2] = 0xc3;
                dispersion_factor[3] = 0xd4;
                dispersion_factor[4] = 0xe5;
                dispersion_factor[5] = 0xf6;
                dispersion_factor[6] = 0xa1;
                dispersion_factor[7] = 0xa2;
            }
            if (mUserKey != null)
            {
                Array.Copy(mUserKey, 0, keys, 0, 16);
            }
            ret = ApduHelper.MakeSam(m_Source_SAM, m_Target_SAM, ref keys[0], ref dispersion_factor[0], 48, 0, 48);
            if (ret == ApduHelper.STATUS_SUCCESS)
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                return 0;
            }
            ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
            return 1;
        }

        /// <summary>
        /// Toggles the batch user-card loop the same way the sub-card toggle does.
        /// AutoThreadForUser restores this button through AutoThreadGotoFinish(2) when it exits.
        /// </summary>
        private void mBtnInitUserAuto_MouseDown(object sender, MouseEventArgs e){
            if (!mIsConnectedDeviceAuto)
            {
                MyMessageBox.ShowWarning("设备未连接，请链接设备 ！");
                return;
            }
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("正在发卡中，请稍等 ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("正在回收卡片中，请稍等 ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("正在初始化子卡，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("正在批量初始化子卡中，请稍等 ...");
                    return;
                }
            }
            lock (mLockObject)
            {
                if (!mIsAutoWriteUserCard)
                {
                    if (this.mTextUserKeyAuto.Text.Trim().Equals(""))
                    {
                        MyMessageBox.ShowWarning("请输入用户密钥 ！");
                        return;
                    }

                    if (this.mTextUserKeyAuto.Text.Trim().Length != 32)
                    {
                        MyMessageBox.ShowWarning("请输入16字节用户密钥 ！");
                        return;
                    }
                    mDispersionFactorKey = new byte[8] { 0xff, 0x8a, 0x9f, 0xd4, 0xC1, 0xae, 0xed, 0xb6 };
                    try
                    {
                        string[] keyStrings = Util.StringToStringArray(this.mTextUserKeyAuto.Text.Trim(), 2);
                        this.mUserKey = Util.StringArrayToByteArray(keyStrings, keyStrings.Length);
                    }
                    catch
                    {
                        MyMessageBox.ShowError("输入错误，请输入16进制数 ！");
                        return;
                    }
                    mIsAutoWriteUserCard = true;
                    mBtnInitUserAuto.Text = "停 止 发 卡";
                    mBtnInitUserAuto.ForeColor = Color.Red;
                    Thread thread = new Thread(new ThreadStart(AutoThreadForUser));
                    thread.Start();
                }
                else
                {
                    mIsAutoWriteUserCard = false;
                }
            }
        }

        /// <summary>
        /// Batch sub-card loop. Each pass prepares the sub card, remaking the mother card if
        /// needed, loads the user key with the fixed dispersion bytes, asks for the next sub card,
        /// and waits 2.5 s. Repeated mother-card or sub-card failures, a failed key load, or a
        /// cleared run flag end the loop.
        /// </summary>
        void AutoThread()
        {
            int notFoundCard = 0;
            uint notFoundSubCard = 0;
            string errorMsg = null;
            uint ret = 0;
            // retcode holds the native InitSam status; ret holds the 0/1 helper results.
            uint retcode = 0;
            WriteLogcat("进入自动批量发卡模式 ...", 0);
            while (true)
            {
                lock (mLockObject)
                {
                    if (!mIsAutoWriteSubCard) break;
                }
                retcode = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                // When the first InitSam succeeds, the mother-card and miss-counting steps are
                // skipped.
                if (retcode == ApduHelper.STATUS_SUCCESS)
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 20, 1, 1);
                }
                else
                {
                    System.Threading.Thread.Sleep(300);
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteSubCard) break;
                    }
                    if (OnMakeMotherCard2ForAuto() > 0)
                    {
                        // Counting from 0, failures at counts 0 through 5 retry the pass. The
                        // seventh failure with no success in between ends the loop, and the count
                        // resets only when the mother-card step succeeds.
                        if (notFoundCard <= 5)
                        {
                            notFoundCard++;
                            continue;
                        }
                        WriteLogcat("连接母卡失败，请插拔一次母卡，重新连接！", 1);
                        ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                        break;
                    }
                    notFoundCard = 0;
                    System.Threading.Thread.Sleep(300);
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteSubCard) break;
                    }
                    ret = (uint)OnInitSam2ForAuto();
                    if (ret == 1)
                    {
                        errorMsg = "未检测到子卡, 请插入子卡，";
                        // The miss count is shown counting from 1: notFoundSubCard 0 shows 1.
                        errorMsg = errorMsg + " 未检测次数 " + (notFoundSubCard + 1) + " 次 !";
                        WriteLogcat(errorMsg, 1);
                        for (int iI = 0; iI < 10; iI++)
                        {
                            System.Threading.Thread.Sleep(100);
                            lock (mLockObject)
                            {
                                if (!mIsAutoWriteSubCard) goto GT_FINISH;
                            }
                        }
                        notFoundSubCard++;
                        // Eight sub-card misses end the loop. The count resets only after a
                        // successful key load.
                        if (notFoundSubCard >= 8)
                        {
                            errorMsg = "未检测到子卡次数过多，请拔插母卡并重新连接！";
                            WriteLogcat(errorMsg, 1);
                            break;
                        }
                        lock (mLockObject)
                        {
                            if (!mIsAutoWriteSubCard) break;
                        }
                        continue;
                    }
                }

                System.Threading.Thread.Sleep(300);
                lock (mLockObject)
                {
                    if (!mIsAutoWriteSubCard) break;
                }
                ret = (uint)OnMakeSamForAuto();
                if (ret == 0)
                {
                    errorMsg = "制作子卡成功, 请更换子卡 ！";
                    notFoundSubCard = 0;
                    WriteLogcat(errorMsg, 0);
                }
                else
                {
                    errorMsg = "制作子卡失败 ！";
                    WriteLogcat(errorMsg, 1);
                    break;
                }
                // Gives the operator 2.5 s (25 × 100 ms) to swap sub cards, checking the stop flag
                // every 100 ms.
                for (int iI = 0; iI < 25; iI++)
                {
                    System.Threading.Thread.Sleep(100);
                    lock (mLockObject)
                    {
                        if (!mIsAutoWriteSubCard) goto GT_FINISH;
                    }
                }
            }
        // Every exit ends here: the exit message, clearing the run flag, and restoring the
        // sub-card button.
        GT_FINISH:
            WriteLogcat("退出自动批量发卡模式 ...", 0);
            mIsAutoWriteSubCard = false;
            AutoThreadGotoFinish(1);
        }

        /// <summary>
        /// Creates the about form on first use and returns the same instance after that.
        /// </summary>
        public AboutForm FaceForm
        {
            get
            {
                if (this._faceForm == null)
                {
                    this._faceForm = new AboutForm();
                }
                return this._faceForm;
            }
        }

        private void mLabAbout_MouseDown(object sender, MouseEventArgs e)
        {
            mLabAbout.ForeColor = Color.FromArgb(5, 116, 226);
            if (e.Button == MouseButtons.Left)
            {
                // Places the about form above the label. For example, with the label at left 303
                // and top 490 and a form 200 wide and 150 high, the client point is (303 + 280 −
                // 100, 490 − 150 − 6) = (483, 334), which is then converted to screen coordinates.
                Point point = base.PointToScreen(new Point((mLabAbout.Left + 280) - (FaceForm.Width / 2), (mLabAbout.Top - FaceForm.Height) - 6));
                this.FaceForm.Show(point.X, point.Y, mLabAbout.Height);
            }
        }

        private void mLabAbout_MouseEnter(object sender, EventArgs e)
        {
            mLabAbout.ForeColor = Color.FromArgb(133, 192, 251);
            // A new underlined Font is created on each enter; MouseLeave disposes it.
            mLabAbout.Font = new Font(mLabAbout.Font, FontStyle.Underline);
        }

        private void mLabAbout_MouseLeave(object sender, EventArgs e)
        {
            mLabAbout.ForeColor = Color.Gray;
            // ResetFont brings back the inherited font. The old font is disposed only if it is not
            // the object now in use, so the font the label draws with is never disposed.
            Font font = mLabAbout.Font;
            mLabAbout.ResetFont();
            if (font != mLabAbout.Font) font.Dispose();
        }

        /// <summary>
        /// Clears both batch run flags and sets mIsClosing in one locked step, so the loops stop at
        /// their next poll and the helpers stop marshalling. The UI thread then pauses 100 ms
        /// before closing goes on.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            lock (mLockObject)
            {
                this.mIsAutoWriteSubCard = false;
                this.mIsAutoWriteUserCard = false;
                this.mIsClosing = true;
            }
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Takes the title from resources, starts in issue mode, and enables only the batch
        /// sub-card button, to match mRBtnInitSubCard being checked at design time.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            this.Text=solvilia.Properties.Resources.mStrName;
            this.mLabTitle.Text = solvilia.Properties.Resources.mStrName;
            this.mRBtnIssueCard.Checked=true;
            this.mRBtnRecoverCard.Checked = false;
            mBtnInitSamAuto.Enabled=true;
            mBtnInitUserAuto.Enabled=false;
            mBtnInitSubCard1.Enabled=false;
            ShowWindows(true);
            this.mTextUserKey.Text = "";
        }

        /// <summary>
        /// Both manual radio buttons are wired to this handler. It clears the key box; issue mode
        /// shows the connect and issue buttons, and recovery mode shows only the recover button and
        /// asks for the old key.
        /// </summary>
        private void mRBtnIssueCard_Click(object sender, EventArgs e)
        {
            this.mTextUserKey.Text = "";
            if (this.mRBtnIssueCard.Checked)
            {
                ShowWindows(true);
                mTextUserKey.WaterText = "请输入16字节用户密钥";
            }
            else
            {
                ShowWindows(false);
                mTextUserKey.WaterText = "请输入16字节旧用户密钥";
            }
        }

        /// <summary>
        /// true shows connect and issue and hides recover; false does the opposite.
        /// </summary>
        private void ShowWindows(bool isShow)
        {
            mBtnInitDevice.Visible = isShow;
            mBtnInitSam.Visible = isShow;
            mBtnRecoverCard.Visible = !isShow;
        }

        /// <summary>
        /// Recover button. After the busy and key checks it opens the reader and loads the config
        /// itself, so no earlier connect is needed, though mIsConnectedDevice is not set. It then
        /// starts RecoveryUserCardThread.
        /// </summary>
        private void mBtnRecoverCard_MouseUp(object sender, MouseEventArgs e)
        {
            lock (mLockObject)
            {
                if (mIsRunning)
                {
                    MessageBox.Show("正在发卡中，请稍等 ...");
                    return;
                }
                if (mIsRecovery)
                {
                    MessageBox.Show("正在回收卡片中，请稍等 ...");
                    return;
                }
                if (mIsInitSubCard)
                {
                    MessageBox.Show("正在初始化子卡，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteSubCard)
                {
                    MessageBox.Show("正在批量初始化子卡中，请稍等 ...");
                    return;
                }
                if (mIsAutoWriteUserCard)
                {
                    MessageBox.Show("正在批量初始化用户卡中，请稍等 ...");
                    return;
                }
            }
            if (this.mTextUserKey.Text.Trim().Length != 32)
            {
                MyMessageBox.ShowWarning("请输入16字节旧用户卡密钥！");
                return;
            }
            try
            {
                // Parses the trimmed text as hex and copies it into the 16-byte mOldUserKey.
                byte[] keyDatas = Util.HexStringToByteArray(this.mTextUserKey.Text.Trim());
                Array.Copy(keyDatas, 0, mOldUserKey, 0, keyDatas.Length);
            }
            catch
            {
                MyMessageBox.ShowWarning("密钥输入错误，请输入16进制数字！");
                return;
            }
            ApduHelper.MUR200Init();
            ApduHelper.MUR200Open(0);
            ApduHelper.PcdConfig(ApduHelper.ISO14443_TYPEA);
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] cfg_File = System.Text.Encoding.ASCII.GetBytes("CpuCardConfig.xml");
            ret = ApduHelper.Load_XML_ConfigFile(ref cfg_File[0]);
            if (ret == 0)
            {
                MyMessageBox.ShowError("未找到配置文件 ！");
                return;
            }
            // Set before the thread starts so that a second click is refused at once.
            mIsRecovery = true;
            Thread thread = new Thread(new ThreadStart(RecoveryUserCardThread));
            thread.Start();
        }

        /// <summary>
        /// Reads the UID, makes the mother card again, and prepares the sub card. It loads the old
        /// key and checks that the card reads back with its tag, then prepares the sub card again
        /// and loads the factory key. Finally it runs InitUserCard and writes a fresh tag and
        /// serial through OnMakeUserCard, which uses up one mUid value.
        /// </summary>
        void RecoveryUserCardThread()
        {
            lock (mLockObject)
            {
                this.mIsRecovery = true;
            }

            WriteLogcat("正在回收卡片，请稍等 ...", 0);
            uint ret = ApduHelper.STATUS_SUCCESS;
            byte[] uid = new byte[4];
            if (!this.GetUserCardNumber(uid))
            {
                ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                ShowMessage(0, "未检测到用户卡，请放置用户卡！");
                goto GT_FINISH_STEP;
            }

            // Same sixteen 0xFF bytes passed to InitUserCard in the issue paths.
            byte[] dispersion_factor = new byte[16] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };

            if (OnMakeMotherCard2() > 0)
            {
                WriteLogcat("连接设备失败 !", 1);
                goto GT_FINISH_STEP;
            }
            System.Threading.Thread.Sleep(300);
            // Two attempts; OnInitSam2 writes its failure message even when isBeep is false.
            if (OnInitSam2(false) > 0 && OnInitSam2(false) > 0)
            {
                goto GT_FINISH_STEP;
            }
            System.Threading.Thread.Sleep(300);
            // The first attempt is silent and the second gives signal and message; recovery stops
            // only if both fail.
            if (OnMakeSam(mOldUserKey, false) > 0 && OnMakeSam(mOldUserKey, true) > 0)
            {
                goto GT_FINISH_STEP;
            }
            WriteLogcat("正在回收卡片，请稍等 ... .", 0);
            System.Threading.Thread.Sleep(300);
            // The card must read back with the old key loaded and carry the tag, or recovery stops
            // here.
            if (CheckThisCardIsIssue(uid) > 0)
            {
                goto GT_FINISH_STEP;
            }
            System.Threading.Thread.Sleep(300);
            ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
            if (ret != ApduHelper.STATUS_SUCCESS)
            {
                ret = ApduHelper.InitSam(m_Source_SAM, m_Target_SAM);
                if (ret != ApduHelper.STATUS_SUCCESS)
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                    WriteLogcat("初始化子卡失败！", 1);
                    goto GT_FINISH_STEP;
                }
            }
            WriteLogcat("正在回收卡片，请稍等 ... ...", 0);
            System.Threading.Thread.Sleep(300);
            // Loads the factory key so the card is initialized again under it, the same key the
            // issue paths check against.
            if (OnMakeSam(mFactoryDefaultKey, false) > 0 && OnMakeSam(mFactoryDefaultKey, true) > 0)
            {
                goto GT_FINISH_STEP;
            }
            System.Threading.Thread.Sleep(300);
            ret = ApduHelper.InitUserCard(m_Source_SAM, m_Target_SAM, ref dispersion_factor[0]);
            if (ret != ApduHelper.STATUS_SUCCESS)
            {
                ret = ApduHelper.InitUserCard(m_Source_SAM, m_Target_SAM, ref dispersion_factor[0]);
                if (ret != ApduHelper.STATUS_SUCCESS)
                {
                    ApduHelper.SetIO((byte)(ApduHelper.BEEP | ApduHelper.LED_G), 8, 1, 3);
                    WriteLogcat("初始化用户卡失败 !", 1);
                    goto GT_FINISH_STEP;
                }
            }
            System.Threading.Thread.Sleep(300);
            OnMakeUserCard();

        // Success and every failure meet here, so mIsRecovery is always cleared unless an
        // exception escapes.
        GT_FINISH_STEP:
            lock (mLockObject)
            {
                this.mIsRecovery = false;
            }
        }

        /// <summary>
        /// Both automatic radio buttons are wired to this handler. Sub-card mode enables only the
        /// batch sub-card button; user-card mode enables the batch user-card button and the single
        /// sub-card button.
        /// </summary>
        private void mRBtnInitSubCard_Click(object sender, EventArgs e)
        {
            if (this.mRBtnInitSubCard.Checked)
            {
                mBtnInitSamAuto.Enabled = true;
                mBtnInitUserAuto.Enabled = false;
                mBtnInitSubCard1.Enabled = false;
            }
            else
            {
                mBtnInitSamAuto.Enabled = false;
                mBtnInitUserAuto.Enabled = true;
                mBtnInitSubCard1.Enabled = true;
            }
        }
    }
}

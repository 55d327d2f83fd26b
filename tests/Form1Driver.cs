/*
 * Base class for the tests. It loads the assembly named "solvilia" plus the fixture's program
 * code, creates that assembly's Form1 and drives it through reflection on its fields and on its
 * protected mouse handlers. Setup points MUR200_CARD at a temporary file for each program, which
 * LayCard writes and Card reads. Setup also starts a UI timer that records and closes every form
 * holding a msgbox_text field. Tests pump messages in WaitFor until the status label or a recorded
 * box shows the expected text from Texts. Teardown clears both auto-write flags and waits for
 * every job flag to drop before closing the form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace Security.Tests
{
    /// <summary>
    /// Opens one program's Form1 as Program creates it, drives the handlers its designer wires,
    /// closes the message boxes it shows (keeping their texts) and lays cards on the reader stand-in.
    /// </summary>
    public abstract class Form1Driver
    {
        /// <summary>
        /// 32 hex digits, which is 16 bytes. Tests cut it to 30 digits for the length check and
        /// swap its first digit for Z for the hex check.
        /// </summary>
        protected const string UserKey = "00112233445566778899AABBCCDDEEFF";
        protected readonly string Program;
        protected Form Form;
        protected string CardPath;
        /// <summary>
        /// Holds the texts of every message box closed since the last Clear; tests clear it before
        /// counting or matching boxes.
        /// </summary>
        protected readonly List<string> Boxes = new List<string>();
        private System.Windows.Forms.Timer mBoxCloser;

        protected Form1Driver(string program)
        {
            Program = program;
        }

        [SetUp]
        public void OpenForm()
        {
            // Connecting finds its configuration file in the test directory.
            // ConnectWithoutConfigFileSaysNotFound moves away from it, and the next setup moves
            // back.
            Environment.CurrentDirectory = TestContext.CurrentContext.TestDirectory;
            // One file per program, for example mur200-card-001.txt in the temp folder. Deleting
            // it first leaves no card on the reader, and File.Delete ignores a file that is
            // missing.
            CardPath = Path.Combine(Path.GetTempPath(), "mur200-card-" + Program + ".txt");
            File.Delete(CardPath);
            Environment.SetEnvironmentVariable("MUR200_CARD", CardPath);
            Boxes.Clear();
            // A Windows Forms timer ticks on the UI thread, and it keeps ticking while a modal box
            // runs its own message loop. So boxes close within about 50 ms without a click.
            mBoxCloser = new System.Windows.Forms.Timer { Interval = 50 };
            mBoxCloser.Tick += CloseBoxes;
            mBoxCloser.Start();
            // For fixture 001 this loads the assembly solvilia001. The form is shown without
            // Application.Run, so messages flow only through the DoEvents calls in this class.
            Form = (Form)Activator.CreateInstance(Assembly.Load("solvilia" + Program).GetType("solvilia.Form1"));
            Form.Show();
            Application.DoEvents();
        }

        [TearDown]
        public void CloseForm()
        {
            // Clearing the auto-write flags ends the batch loops. Waiting on Busy keeps a running
            // job from touching the next test's card file.
            SetField("mIsAutoWriteSubCard", false);
            SetField("mIsAutoWriteUserCard", false);
            WaitFor(() => !Busy, () => "the jobs to end");
            // A form the test closed itself is already disposed, because Close disposes a modeless
            // form that was shown.
            if (!Form.IsDisposed)
            {
                Form.Close();
                Form.Dispose();
            }
            mBoxCloser.Dispose();
        }

        private void CloseBoxes(object sender, EventArgs e)
        {
            // The forms are copied to an array first, because closing a box changes
            // Application.OpenForms during the loop.
            foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
            {
                FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Boxes.Add((string)text.GetValue(box));
                    box.Close();
                }
            }
        }

        protected T Get<T>(string field)
        {
            return (T)Form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Form);
        }

        protected void SetField(string field, object value)
        {
            Form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, value);
        }

        protected bool Busy
        {
            get
            {
                // True while any of the five job flags is set; a job counts as ended only when all
                // five are false.
                return new[] { "mIsRunning", "mIsRecovery", "mIsInitSubCard", "mIsAutoWriteSubCard", "mIsAutoWriteUserCard" }.Any(Get<bool>);
            }
        }

        protected string Status
        {
            get { return Get<Label>("mLabStatus").Text; }
        }

        /// <summary>A left button's mouse event ("OnMouseDown", "OnMouseUp") on a control of the form.</summary>
        protected void Mouse(string control, string onEvent)
        {
            Control target = Get<Control>(control);
            // OnMouseDown and OnMouseUp are protected on Control, so reflection calls them to
            // raise the handlers the designer wired, as a left click at (5, 5).
            typeof(Control).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(target, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
            Application.DoEvents();
        }

        protected void Choose(string radioButton)
        {
            Get<RadioButton>(radioButton).PerformClick();
            Application.DoEvents();
        }

        protected void Type(string textBox, string text)
        {
            // Setting Text directly raises TextChanged but sends no key events.
            Get<TextBox>(textBox).Text = text;
        }

        protected void WaitFor(Func<bool> condition, Func<string> what)
        {
            // Polls every 10 ms and pumps messages so that timers, boxes and UI updates can run.
            // After 30 seconds it fails with what(), which is built only at that point so it shows
            // the latest status.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    Assert.Fail("Timed out waiting for " + what());
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Waits until the status line or a message box says the program's text of that name.</summary>
        protected void Said(string name, params object[] args)
        {
            // For example, Said("noUserCard", 2) waits for "times 2s!" under 002 and "未检测次数 2次 !"
            // under 001. The text may appear anywhere in the status label or in any recorded box.
            string text = string.Format(Texts[Program][name], args);
            WaitFor(() => Status.Contains(text) || Boxes.Any(b => b.Contains(text)),
                () => "\"" + text + "\"; status: \"" + Status + "\"; boxes: " + string.Join(" | ", Boxes));
        }

        protected string Text(string name)
        {
            return Texts[Program][name];
        }

        protected void Connect(string button, string onEvent)
        {
            Mouse(button, onEvent);
            Said("connected");
        }

        /// <summary>The lines of a card the maker delivered for this program: UID, factory key, data.</summary>
        protected string[] FactoryCard(int n)
        {
            // For example, FactoryCard(1) under fixture 002 reads cards/002-card-1.txt from the
            // test directory.
            return File.ReadAllLines(Path.Combine(TestContext.CurrentContext.TestDirectory, "cards", Program + "-card-" + n + ".txt"));
        }

        protected void LayCard(string[] lines)
        {
            File.WriteAllLines(CardPath, lines);
        }

        protected string[] Card
        {
            get { return File.ReadAllLines(CardPath); }
        }

        /// <summary>The key the card on the reader was made under; null while the stand-in rewrites it.</summary>
        protected string CardKey
        {
            get
            {
                string[] lines = Card;
                return lines.Length == 3 ? lines[1] : null;
            }
        }

        /// <summary>The running card number as data bytes 16–23 hold it.</summary>
        protected static string CardNumber(ulong number)
        {
            // X16 gives 16 uppercase hex digits, so 1234567890 becomes 00000000499602D2, the same
            // text as hex characters 32–47 of the data line.
            return number.ToString("X16");
        }

        /// <summary>
        /// Keyed first by fixture argument and then by message name. Both programs need the same
        /// names, and the {0} in noUserCard takes the miss count.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Texts = new Dictionary<string, Dictionary<string, string>>
        {
            ["001"] = new Dictionary<string, string>
            {
                ["name"] = "国密发卡软件",
                ["connected"] = "连接成功 ！",
                ["configMissing"] = "未找到配置文件 ！",
                ["notConnected"] = "设备未连接，请链接设备 ！",
                ["enterKey"] = "请输入用户密钥 ！",
                ["keyLength"] = "请输入16字节用户密钥 ！",
                ["notHex"] = "输入错误，请输入16进制数 ！",
                ["noCard"] = "未检测到用户卡，请放置用户卡！",
                ["readFailed"] = "读卡失败，请放置用户卡或密钥错误！",
                ["invalidCard"] = "无效用户卡！",
                ["userCardMade"] = "制作用户卡成功 !",
                ["oldKeyLength"] = "请输入16字节旧用户卡密钥！",
                ["oldKeyNotHex"] = "密钥输入错误，请输入16进制数字！",
                ["waterKey"] = "请输入16字节用户密钥",
                ["waterOldKey"] = "请输入16字节旧用户密钥",
                ["stop"] = "停 止 发 卡",
                ["batchSub"] = "2. 批量初始化子卡",
                ["batchUser"] = "3. 批量初始化用户卡",
                ["subCardMade"] = "制作子卡成功, 请更换子卡 ！",
                ["initSubCardDone"] = "初始化子卡成功！",
                ["replaceCard"] = "请替换卡片",
                ["noUserCard"] = "未检测次数 {0}次 !",
            },
            ["002"] = new Dictionary<string, string>
            {
                ["name"] = "国密发卡软件",
                ["connected"] = "Connect successful！",
                ["configMissing"] = "Configuration file not found！",
                ["notConnected"] = "Device is not connected, please connect device！",
                ["enterKey"] = "Please input user key！",
                ["keyLength"] = "Please input 16 bytes user key！",
                ["notHex"] = "Input error, please enter hex number！",
                ["noCard"] = "User card not found, please place user card!",
                ["readFailed"] = "Failed to read card, please place user card or key error!",
                ["invalidCard"] = "Invalid user card！",
                ["userCardMade"] = "Make user card successful !",
                ["oldKeyLength"] = "Please enter a 16-byte old user card key！",
                ["oldKeyNotHex"] = "Key input error, please enter hexadecimal number！",
                ["waterKey"] = "Please enter a 16-byte user key",
                ["waterOldKey"] = "Please enter a 16-byte old user key",
                ["stop"] = "Stop",
                ["batchSub"] = "2. Auto init sub card",
                ["batchUser"] = "3. Auto init user card",
                ["subCardMade"] = "Make card successfully, replace the card！",
                ["initSubCardDone"] = "Init sub card successful！",
                ["replaceCard"] = "Please replcae the card",
                ["noUserCard"] = "times {0}s!",
            },
        };
    }
}

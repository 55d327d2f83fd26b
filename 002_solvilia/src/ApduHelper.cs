/*
 * Constants and P/Invoke entry points for the MUR200.dll reader library. They cover device setup,
 * XML configuration loading, the buzzer and LED, SAM and card issuing calls, and the ISO 14443
 * Type A steps: request, anticollision, select and halt.
 */
using System.Runtime.InteropServices;

namespace solvilia
{
    /// <summary>
    /// 读写器 MUR200 接口
    /// </summary>
    public static class ApduHelper
    {
        public const uint STATUS_SUCCESS = 0;
        public const byte ISO14443_TYPEA = 0;
        /// <summary>
        /// In ISO 14443-3, 0x52 is the wake-up command WUPA, which also answers cards that were
        /// halted, unlike REQA 0x26.
        /// </summary>
        public const byte ISO14443_3A_REQALL = 0x52;
        /// <summary>
        /// 0x93 is the ISO 14443-3 select code for cascade level 1, which covers the first part of
        /// the UID in anticollision and select.
        /// </summary>
        public const byte SELECT_LEVEL_1 = 0x93;
        /// <summary>
        /// SetIO 控制字：bit0 蜂鸣器，bit2 绿灯
        /// </summary>
        public const byte BEEP = 0x01;
        /// <summary>
        /// The bits combine, so BEEP | LED_G, which is 0x05, drives the buzzer and the green light
        /// together.
        /// </summary>
        public const byte LED_G = 0x04;

        [DllImport("MUR200.dll")]
        public static extern int MUR200Init();

        [DllImport("MUR200.dll")]
        public static extern int MUR200Open(int index);

        [DllImport("MUR200.dll")]
        public static extern int PcdConfig(byte type);

        /// <summary>
        /// A ref byte parameter passes the address of one byte, so callers hand over element 0 of
        /// an array. The declaration carries no length, so the array must be as large as the native
        /// side reads or writes.
        /// </summary>
        [DllImport("MUR200.dll")]
        public static extern uint Load_XML_ConfigFile(ref byte fileName);

        [DllImport("MUR200.dll")]
        public static extern int SetIO(byte control, byte onTime, byte offTime, byte count);

        [DllImport("MUR200.dll")]
        public static extern uint MakeMotherCard(ref byte key);

        [DllImport("MUR200.dll")]
        public static extern uint MakeSam(byte sourceSam, byte targetSam, ref byte key, ref byte factor, int keyLen, int offset, int len);

        [DllImport("MUR200.dll")]
        public static extern uint InitSam(byte sourceSam, byte targetSam);

        [DllImport("MUR200.dll")]
        public static extern uint MakeUserCard(byte sourceSam, byte targetSam, ref byte data);

        [DllImport("MUR200.dll")]
        public static extern uint ReadUserCard(byte sourceSam, byte targetSam, ref byte data);

        [DllImport("MUR200.dll")]
        public static extern uint InitUserCard(byte sourceSam, byte targetSam, ref byte key);

        [DllImport("MUR200.dll")]
        public static extern byte PiccReset(int offTime, int onTime);

        [DllImport("MUR200.dll")]
        public static extern byte PiccRequest(byte req, ref byte atq);

        [DllImport("MUR200.dll")]
        public static extern byte PiccAnticoll(byte bitCount, byte selectCode, byte bits, ref byte uid);

        [DllImport("MUR200.dll")]
        public static extern byte PiccSelect(byte selectCode, ref byte uid, ref byte sak);

        [DllImport("MUR200.dll")]
        public static extern byte PiccHaltA();
    }
}

/*
 * Carries the settings for one block operation: auth mode, sector, a 6-byte key, block count, a
 * data length and a 256-byte data buffer, each read and set through paired methods. GetKey and
 * GetBlockData return the internal arrays themselves, so a caller's changes to them show up in
 * this object.
 */
namespace solvilia
{
    public class MifareOneBlockParameters
    {
        public MifareOneBlockParameters()
        {

        }

        #region 属性
        private byte mAuthMode;
        private byte mSector;

        private byte[] mKeyArray = new byte[6];

        private byte[] mBlockData = new byte[256];

        private byte mBlockCount;
        private short mBlockDataLength;

        #endregion

        #region 方法

        public byte GetAuthMode()
        {
            return this.mAuthMode;
        }
        public void SetAuthMode(byte authMode)
        {
            this.mAuthMode = authMode;
        }

        public byte GetSector()
        {
            return this.mSector;
        }

        public void SetSector(byte sector)
        {
            this.mSector = sector;
        }

        public byte[] GetKey()
        {
            return this.mKeyArray;
        }

        public byte GetBlockCount()
        {
            return this.mBlockCount;
        }

        public void SetBlockCount(byte blockCount)
        {
            this.mBlockCount = blockCount;
        }

        public short GetBlockDataLength()
        {
            return this.mBlockDataLength;
        }

        public void SetBlockDataLength(short len)
        {
            this.mBlockDataLength = len;
        }

        /// <summary>
        /// Copies len bytes of keyData from startByte into the front of the 6-byte key; len above 6
        /// throws IndexOutOfRangeException, and bytes past len keep their old values.
        /// </summary>
        public void SetKey(byte[] keyData, int startByte, int len)
        {
            for (int i = 0; i < len; i++)
            {
                this.mKeyArray[i] = keyData[startByte + i];
            }
        }

        public byte[] GetBlockData()
        {
            return this.mBlockData;
        }

        /// <summary>
        /// Fills the 256-byte buffer the same way; mBlockDataLength is not changed here and has to
        /// be set with SetBlockDataLength.
        /// </summary>
        public void SetBlockData(byte[] stream, int startByte, int len)
        {
            for (int i = 0; i < len; i++)
            {
                this.mBlockData[i] = stream[startByte + i];
            }
        }

        #endregion
    }
}

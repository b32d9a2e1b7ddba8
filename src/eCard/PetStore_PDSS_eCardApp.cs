/*
 * Serves eCard requests by calling a native card-reader library. Each public method allocates a
 * result buffer and hands a library call to Run, which opens the reader on port 1, runs the call,
 * always closes the port, and answers the buffer as uppercase hex or "ERROR:" with the return
 * code. Sector and block indexes become absolute block numbers as sector times four plus block.
 * KeyType and ToBytes turn the string key type and hex key into the arguments that the
 * password-taking calls expect.
 */
using System;
using System.Runtime.InteropServices;

using vs.com.dalbero.gdsbg.easbu.dci.ped.itf;
using vs.com.dalbero.pdss.pet_store.itf;
using vs.com.dalbero.pdss.pet_store.eCard.util;
namespace vs.com.dalbero.pdss.pet_store.eCard
{
    //the eCard service's work: drives the card reader through its library
    public class PetStore_PDSS_eCardApp : IPetStore_PDSS_eCard
    {
        //  control dll import: each function returns 0 when done, else 1 reader not open, 2 no card, 3 authentication refused, 4 out of range
        const string strAPIDLL = "lib\\CPP_LibPetStore_PDSS.dll";
        [DllImport(strAPIDLL)]
        static extern int Dev_OpenComport(int port);
        [DllImport(strAPIDLL)]
        static extern void Dev_CloseComport();
        [DllImport(strAPIDLL)]
        static extern int Dev_ReadSectorDataEx(int SectorNo, byte[] data);            //64 bytes, the reader's own work-card key
        [DllImport(strAPIDLL)]
        static extern int Dev_ReadBlockDataEx(int BlockNo, byte[] data);              //16 bytes, the reader's own work-card key
        [DllImport(strAPIDLL)]
        static extern int Dev_ReadBlockDataPW(int BlockNo, byte KeyType, byte[] Key, byte[] data);
        [DllImport(strAPIDLL)]
        static extern int Dev_WriteBlockDataPW(int BlockNo, byte KeyType, byte[] Key, byte[] data);

        /// <summary>
        /// Placed unchanged between the two keys of every trailer that HW_writeSectorDataByBlock
        /// writes.
        /// </summary>
        const string strAccessBits = "FF078069";
        const string strTransportKey = "FFFFFFFFFFFF";

        public string API_Dev_ReadSectorDataEx(int SectorNo)
        {
            byte[] data = new byte[64];
            return Run("API_Dev_ReadSectorDataEx", data, () => Dev_ReadSectorDataEx(SectorNo, data));
        }

        public string API_Dev_ReadBlockDataEx(int BlockNo)
        {
            byte[] data = new byte[16];
            return Run("API_Dev_ReadBlockDataEx", data, () => Dev_ReadBlockDataEx(BlockNo, data));
        }

        public string test_API_Library()
        {
            // Reads block 0 with the reader's own key.
            return API_Dev_ReadBlockDataEx(0);
        }

        //writes the sector's trailer: sNewReadKey in the key slot that sReadKeyType names, sNewDefaultKey in the other
        public string HW_writeSectorDataByBlock(int SectorIndex, string sKeyType, string sKey, string sReadKeyType, string sNewReadKey, string sNewDefaultKey)
        {
            // With sReadKeyType "A", KeyType gives 0x60, so data is new read key, access bits,
            // then new default key. That is 6+4+6 = 16 bytes when each key has 12 hex digits.
            // ToBytes runs here, before Run, so bad hex throws before the reader is opened.
            byte[] data = (KeyType(sReadKeyType) == 0x60) ? ToBytes(sNewReadKey + strAccessBits + sNewDefaultKey) : ToBytes(sNewDefaultKey + strAccessBits + sNewReadKey);
            // Sector 2 writes block 11. Run hex-encodes data, so on success the answer echoes the
            // bytes written and does not read them back from the card.
            return Run("HW_writeSectorDataByBlock", data, () => Dev_WriteBlockDataPW(SectorIndex * 4 + 3, KeyType(sKeyType), ToBytes(sKey), data));
        }

        public string HW_readBlockData(int SectorIndex, int BlockIndex, string sKeyType, string sKey)
        {
            byte[] data = new byte[16];
            // SectorIndex 2 with BlockIndex 1 reads block 9; BlockIndex is passed on without a
            // range check.
            return Run("HW_readBlockData", data, () => Dev_ReadBlockDataPW(SectorIndex * 4 + BlockIndex, KeyType(sKeyType), ToBytes(sKey), data));
        }

        public string HW_readSectorDataByBlock(int SectorIndex, string sKeyType, string sKey)
        {
            byte[] data = new byte[64];
            // The key is parsed once for all four reads.
            byte[] key = ToBytes(sKey);
            return Run("HW_readSectorDataByBlock", data, () =>
            {
                byte[] block = new byte[16];
                for (int i = 0; i < 4; i++)
                {
                    // Stops at the first nonzero code and returns it. Run then answers only the
                    // error, so the partly filled data is never returned.
                    int iRet = Dev_ReadBlockDataPW(SectorIndex * 4 + i, KeyType(sKeyType), key, block);
                    if (iRet != 0)
                        return iRet;
                    // Block i goes to bytes i*16 to i*16+15 of the 64-byte result.
                    Array.Copy(block, 0, data, i * 16, 16);
                }
                return 0;
            });
        }

        public string test_HW_Library()
        {
            // Reads sector 0 block 0 with key A and the transport key.
            return HW_readBlockData(0, 0, "A", strTransportKey);
        }

        //opens the reader, does the work and closes it; answers data as hex, or "ERROR:" and the return code
        private string Run(string sOperation, byte[] data, Func<int> work)
        {
            // The port number is fixed at 1; if opening fails, the work is skipped and the open
            // code is reported.
            int iRet = Dev_OpenComport(1);
            try
            {
                if (iRet == 0)
                    iRet = work();
            }
            finally
            {
                // Runs after a failed open, a failed call or an exception, so every call leaves
                // the port closed.
                Dev_CloseComport();
            }
            if (iRet != 0)
            {
                DDSHelper.Log(DCILogLevel.Error, sOperation + ": ERROR:" + iRet);
                return "ERROR:" + iRet;
            }
            // BitConverter gives "0A-FF"; removing the dashes leaves "0AFF", two digits per byte.
            string sResult = BitConverter.ToString(data).Replace("-", "");
            if (DDSHelper.IsDebug)
                DDSHelper.Log(DCILogLevel.Debug, sOperation, sResult);
            return sResult;
        }

        private static byte KeyType(string sKeyType)
        {
            // Anything but exactly "B", including "b" or null, selects 0x60.
            return (byte)((sKeyType == "B") ? 0x61 : 0x60);
        }

        private static byte[] ToBytes(string sHex)
        {
            // An odd length drops the last digit, a non-hex pair throws FormatException, and a
            // null string throws.
            byte[] bytes = new byte[sHex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}

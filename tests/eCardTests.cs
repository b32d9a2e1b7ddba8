/*
 * Tests every eCard operation against a 1024-byte card image of 16 sectors of 64 bytes. Each read
 * must answer the image bytes at its offset in hex. A write must answer the new trailer. A wrong
 * key must answer "ERROR:3", and a missing card file must answer "ERROR:2".
 */
using System;
using System.IO;
using Xunit;

namespace PetStore_PDSS.Tests
{
    [Collection("program")]
    public class eCardTests
    {
        const string TransportKey = "FFFFFFFFFFFF";
        private readonly ProgramFixture m_Program;
        private readonly byte[] m_Card = new byte[1024];

        //a card image with other bytes in every block, each trailer with the transport keys
        public eCardTests(ProgramFixture program)
        {
            m_Program = program;
            for (int i = 0; i < m_Card.Length; i++)
                m_Card[i] = (byte)(i * 7 + 3);
            for (int iSector = 0; iSector < 16; iSector++)
                Array.Copy(Hex("FFFFFFFFFFFFFF078069FFFFFFFFFFFF"), 0, m_Card, iSector * 64 + 48, 16);
            // xUnit builds a new instance for each test, so every test starts from this unmodified
            // image.
            File.WriteAllBytes(m_Program.ECardFile, m_Card);
        }

        private string Call(string sOperation, params object[] args)
        {
            return m_Program.Call("IPetStore_PDSS_eCard", sOperation, args).Value;
        }

        private static byte[] Hex(string sHex)
        {
            byte[] bytes = new byte[sHex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Offsets follow block number times 16: block 5 is byte 80, sector 2 block 1 is block 9
        /// and byte 144, and sector 3 starts at byte 192.
        /// </summary>
        [Theory]
        [InlineData(64, 64, "API_Dev_ReadSectorDataEx", "SectorNo", 1)]
        [InlineData(80, 16, "API_Dev_ReadBlockDataEx", "BlockNo", 5)]
        [InlineData(0, 16, "test_API_Library")]
        [InlineData(144, 16, "HW_readBlockData", "SectorIndex", 2, "BlockIndex", 1, "sKeyType", "B", "sKey", TransportKey)]
        [InlineData(192, 64, "HW_readSectorDataByBlock", "SectorIndex", 3, "sKeyType", "A", "sKey", TransportKey)]
        [InlineData(0, 16, "test_HW_Library")]
        public void Operation_answers_the_bytes_of_the_card(int iOffset, int iLength, string sOperation, params object[] args)
        {
            Assert.Equal(BitConverter.ToString(m_Card, iOffset, iLength).Replace("-", ""), Call(sOperation, args));
        }

        [Fact]
        public void HW_writeSectorDataByBlock_rekeys_the_sector()
        {
            // With read key type "B", the new default key comes first and the read key goes in the
            // second slot.
            Assert.Equal("B0B1B2B3B4B5FF078069A0A1A2A3A4A5", Call("HW_writeSectorDataByBlock", "SectorIndex", 2, "sKeyType", "A", "sKey", TransportKey,
                "sReadKeyType", "B", "sNewReadKey", "A0A1A2A3A4A5", "sNewDefaultKey", "B0B1B2B3B4B5"));
            Assert.Equal("A0A1A2A3A4A5FF078069B0B1B2B3B4B5", Call("HW_writeSectorDataByBlock", "SectorIndex", 3, "sKeyType", "B", "sKey", TransportKey,
                "sReadKeyType", "A", "sNewReadKey", "A0A1A2A3A4A5", "sNewDefaultKey", "B0B1B2B3B4B5"));

            // Sector 2's key A is now B0B1B2B3B4B5, so the transport key is refused with code 3.
            Assert.Equal("ERROR:3", Call("HW_readBlockData", "SectorIndex", 2, "BlockIndex", 0, "sKeyType", "A", "sKey", TransportKey));
            // Key B with the new read key opens sector 2's block 0, which is bytes 128 to 143 of
            // the image.
            Assert.Equal(BitConverter.ToString(m_Card, 128, 16).Replace("-", ""), Call("HW_readBlockData", "SectorIndex", 2, "BlockIndex", 0, "sKeyType", "B", "sKey", "A0A1A2A3A4A5"));
        }

        [Fact]
        public void Reads_fail_with_a_wrong_key_or_no_card()
        {
            Assert.Equal("ERROR:3", Call("HW_readSectorDataByBlock", "SectorIndex", 1, "sKeyType", "A", "sKey", "000000000000"));
            // Without the card file, a read must report code 2.
            File.Delete(m_Program.ECardFile);
            Assert.Equal("ERROR:2", Call("API_Dev_ReadBlockDataEx", "BlockNo", 0));
        }
    }
}

/*
 * Tests the citizen card service in the shared running program. A GB2312 card file with nine field
 * lines and one trailing line must come back as the readCard result's element values. With the
 * file removed, the result must be nil.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace PetStore_PDSS.Tests
{
    /// <summary>
    /// Shares one program process with eCardTests, and xUnit runs the classes of one collection one
    /// after another.
    /// </summary>
    [Collection("program")]
    public class ChinaCitizenCardTests
    {
        private readonly ProgramFixture m_Program;

        public ChinaCitizenCardTests(ProgramFixture program)
        {
            m_Program = program;
        }

        [Fact]
        public void readCard_returns_the_card_fields_and_shows_the_card()
        {
            string[] card = { "王小明", "男", "汉", "19900101", "北京市东城区东华门街道1号", "110101199001011234", "北京市公安局东城分局", "20100101", "20300101" };
            // The trailing line is written but not expected back; only the nine fields are
            // compared.
            File.WriteAllText(m_Program.IdCardFile, string.Join("\n", card) + "\n05.01-20101010-0001\n", Encoding.GetEncoding("GB2312"));

            var result = m_Program.Call("IPetStore_PDSS_ChinaCitizenCard", "readCard");

            Assert.Equal(card, result.Elements().Select(e => e.Value));
            // Also waits for the program's console output naming the card ID and a GetLocaleInfo
            // call.
            Assert.True(m_Program.WaitForOutput("CardID = 110101199001011234"));
            Assert.True(m_Program.WaitForOutput("GetLocaleInfo(): LCTYPE=2"));
        }

        [Fact]
        public void readCard_without_a_card_returns_no_array()
        {
            File.Delete(m_Program.IdCardFile);

            var result = m_Program.Call("IPetStore_PDSS_ChinaCitizenCard", "readCard");

            // A null array is serialized as the result element with xsi:nil set to "true".
            Assert.Equal("true", (string)result.Attribute(XName.Get("nil", "http://www.w3.org/2001/XMLSchema-instance")));
        }
    }
}

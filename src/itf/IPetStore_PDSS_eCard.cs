/*
 * Service contract shared by the card service and the application object it resolves. Each
 * operation is published both as a WCF OperationContract and as an ASMX WebMethod, and every one
 * returns a string.
 */
using System.ServiceModel;
using System.Web.Services;
namespace vs.com.dalbero.pdss.pet_store.itf
{
    [WebServiceBinding(Name = "IPetStore_PDSS_eCardService", Namespace = "http://pdss.dalbero.com/IPetStore_PDSS_eCard", ConformsTo = WsiProfiles.BasicProfile1_1, EmitConformanceClaims = true)]
    [ServiceContract(Name = "IPetStore_PDSS_eCardService", Namespace = "http://pdss.dalbero.com/IPetStore_PDSS_eCard")]
    public interface IPetStore_PDSS_eCard
    {
        /*SWIPECARD BLOCK READ/WRITE*/
        [OperationContract]
        [WebMethod]
        string API_Dev_ReadSectorDataEx(int SectorNo);
        /// <summary>
        /// The API_Dev_ operations take only a sector or block number, while the HW_ operations
        /// below also take a key type and a key string.
        /// </summary>
        [OperationContract]
        [WebMethod]
        string API_Dev_ReadBlockDataEx(int BlockNo);
        
        /*HW BLOCK READ/WRITE*/
        [OperationContract]
        [WebMethod]
        string test_API_Library();
        [OperationContract]
        [WebMethod]
        string HW_writeSectorDataByBlock(int SectorIndex, string sKeyType, string sKey, string sReadKeyType, string sNewReadKey, string sNewDefaultKey);
        [OperationContract]
        [WebMethod]
        string HW_readBlockData(int SectorIndex, int BlockIndex, string sKeyType, string sKey); 
        [OperationContract]
        [WebMethod]
        string HW_readSectorDataByBlock(int SectorIndex, string sKeyType, string sKey);

        [OperationContract]
        [WebMethod]
        string test_HW_Library();
    }
}

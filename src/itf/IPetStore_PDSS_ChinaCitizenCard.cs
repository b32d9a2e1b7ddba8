/*
 * WCF service contract, also marked for ASMX, with a single operation readCard that returns the
 * card's fields as a string array, or null when reading fails.
 */
using System.ServiceModel;
using System.Web.Services;
namespace vs.com.dalbero.pdss.pet_store.itf
{
    [WebServiceBinding(Name = "IPetStore_PDSS_ChinaCitizenCardService", Namespace = "http://pdss.dalbero.com/IPetStore_PDSS_ChinaCitizenCard", ConformsTo = WsiProfiles.BasicProfile1_1, EmitConformanceClaims = true)]
    [ServiceContract(Name = "IPetStore_PDSS_ChinaCitizenCardService", Namespace = "http://pdss.dalbero.com/IPetStore_PDSS_ChinaCitizenCard")]
    interface IPetStore_PDSS_ChinaCitizenCard
    {
        [OperationContract]
        [WebMethod]
        string[] readCard();
    }
}

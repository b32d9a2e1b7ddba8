/*
 * Exposes the card block and sector operations of IPetStore_PDSS_eCard as a WCF/ASMX service. Each
 * call is forwarded, with its arguments unchanged, to the object resolved through IMyApp, and that
 * object's string result is returned. Nothing is checked or cached here, so argument checks and
 * exceptions come from that object; if the Spring lookup yields null, every operation throws
 * NullReferenceException.
 */
using System;
using System.ServiceModel;				//WCF REST Feature:OperationContext
using System.ServiceModel.Channels;		//WCF REST Feature:MessageProperties
using System.Web.Services;

using vs.com.dalbero.gdsbg.easbu.dci.ped.itf;
using vs.com.dalbero.pdss.pet_store.itf;
using vs.com.dalbero.pdss.pet_store.eCard.util;
using System.Collections.Generic;
namespace vs.com.dalbero.pdss.pet_store.eCard.wcf
{
    //訪問模式(不影響DDSApp的內部線程模式)
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    [WebService(Name = "IPetStore_PDSS_eCardService", Namespace = "http://pdss.dalbero.com/IPetStore_PDSS_eCard")]
    public class SVC_IPetStore_PDSS_eCard : IPetStore_PDSS_eCard
    {
        /// <summary>
        /// Sector and block numbers go through as given; this class applies no range limits to
        /// them.
        /// </summary>
        public string API_Dev_ReadSectorDataEx(int SectorNo)
        {
            return IMyApp.API_Dev_ReadSectorDataEx(SectorNo);
        }

        public string API_Dev_ReadBlockDataEx(int BlockNo)
        {
            return IMyApp.API_Dev_ReadBlockDataEx(BlockNo);
        }

        public string test_API_Library()
        {
            return IMyApp.test_API_Library();
        }

        /// <summary>
        /// All six strings pass straight through, so empty or null keys reach the application
        /// object unchanged.
        /// </summary>
        public string HW_writeSectorDataByBlock(int SectorIndex, string sKeyType, string sKey, string sReadKeyType, string sNewReadKey, string sNewDefaultKey)
        {
            return IMyApp.HW_writeSectorDataByBlock(SectorIndex, sKeyType, sKey, sReadKeyType, sNewReadKey, sNewDefaultKey); 
        }
        public string HW_readBlockData(int SectorIndex, int BlockIndex, string sKeyType, string sKey)
        {
            return IMyApp.HW_readBlockData(SectorIndex, BlockIndex, sKeyType, sKey); 
        }
        public string HW_readSectorDataByBlock(int SectorIndex, string sKeyType, string sKey)
        {
            return IMyApp.HW_readSectorDataByBlock(SectorIndex, sKeyType, sKey); 
        }

        public string test_HW_Library()
        {
            return IMyApp.test_HW_Library();
        }

        #region debug
        public string ClientIP
        {
            get
            {
                // Valid only inside a WCF call; elsewhere OperationContext.Current is null and the
                // next line throws.
                OperationContext context = OperationContext.Current;
                MessageProperties prop = context.IncomingMessageProperties;
                RemoteEndpointMessageProperty endpoint = prop[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                string ip = endpoint.Address;
                return (ip);
            }
        }

        public vs.com.dalbero.pdss.pet_store.itf.IPetStore_PDSS_eCard IMyApp
        {
            get{
                // The object is resolved afresh from the Spring.NET context on every access, so
                // each forwarding method does its own lookup.
                return (Spring.Context.Support.ContextRegistry.GetContext().GetObject("PetStore_PDSS_eCardApp") as vs.com.dalbero.pdss.pet_store.itf.IPetStore_PDSS_eCard);
            }
        }

        //WCF REST Feature: </SOAP-ENV:Header>
        public string DCISoapHeaderNode
        {
            get
            {
                // If DCISoapHeader is absent, FindHeader gives -1 and the getter throws
                // KeyNotFoundException; the setter below always throws.
                int idx = OperationContext.Current.IncomingMessageHeaders.FindHeader("DCISoapHeader", "http://skytiger.dalbero.com/ISkyTiger_MACListImporter");
                if (idx >= 0)
                    return (OperationContext.Current.IncomingMessageHeaders.GetHeader<string>(idx)).ToString();
                else
                    throw new KeyNotFoundException("DCISoapHeader is missing !");
            }
            set{
                throw new NotImplementedException("DCISoapHeaderNode: there is no set accessor");
            }
        }
        #endregion debug
    }
}

/*
 * Sets up the DDS helper's configuration and log, then opens one WCF host per card service and
 * keeps the process alive until it is killed.
 */
using System;
using System.ServiceModel;
using System.Threading;
using vs.com.dalbero.easbg.easbu.dci.ped.itf;
using vs.com.dalbero.gdsbg.easbu.dci.ped.itf;
using vs.com.dalbero.pdss.pet_store.ChinaCitizenCard.wcf;
using vs.com.dalbero.pdss.pet_store.eCard.util;
using vs.com.dalbero.pdss.pet_store.eCard.wcf;

namespace vs.com.dalbero.pdss.pet_store
{
    //the DDS host's part: its configuration and log, then both services from App.config
    class Program
    {
        static void Main()
        {
            // Both must be set before the hosts open, because service operations log through
            // DDSHelper.
            DDSHelper.IDCIConfiguration = new DCIConfiguration();
            DDSHelper.IDCILog = new DCILog();

            ServiceHost eCardHost = new ServiceHost(typeof(SVC_IPetStore_PDSS_eCard));
            ServiceHost citizenCardHost = new ServiceHost(typeof(SVC_IPetStore_PDSS_ChinaCitizenCard));
            eCardHost.Open();
            citizenCardHost.Open();
            // Reads Endpoints[0], so each service needs at least one configured endpoint; the test
            // fixture waits for the "is ready" text.
            Console.WriteLine("PetStore_PDSS is ready: {0} {1}", eCardHost.Description.Endpoints[0].Address, citizenCardHost.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

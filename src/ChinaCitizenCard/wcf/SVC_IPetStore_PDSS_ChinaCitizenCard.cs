/*
 * Reads an identity card through a native reader driver and returns its fields as strings from a
 * WCF/ASMX operation. readCard calls initialize, which probes two port ranges with CVR_InitComm
 * until one returns 1. It then authenticates the card, reads its content and hands off to
 * FillData, which copies each field from the driver into a byte buffer and decodes it as GB2312.
 * After any attempt that gets past initialize, a finally block closes the device and clears the
 * initialized flag, so the next call probes the ports again.
 */
using System;
using System.ServiceModel;				//WCF REST Feature:OperationContext
using System.ServiceModel.Channels;		//WCF REST Feature:MessageProperties
using System.Web.Services;
using System.Runtime.InteropServices;
using vs.com.dalbero.gdsbg.easbu.dci.ped.itf;
using vs.com.dalbero.pdss.pet_store.itf;
using vs.com.dalbero.pdss.helper;
using System.Text;

using System.Collections.Generic;
namespace vs.com.dalbero.pdss.pet_store.ChinaCitizenCard.wcf
{
    //訪問模式(不影響DDSApp的內部線程模式)
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    [WebService(Name = "IPetStore_PDSS_ChinaCitizenCardService", Namespace = "http://pdss.dalbero.com/IPetStore_PDSS_ChinaCitizenCard")]
    public class SVC_IPetStore_PDSS_ChinaCitizenCard : IPetStore_PDSS_ChinaCitizenCard
    {
        /// <summary>
        /// Last CVR_InitComm results, where 1 means success; when a probe loop in initialize finds
        /// no port, the field keeps the value returned for the last port it tried (1016 or 4).
        /// </summary>
        private int m_iRetUSB = 0;
        private int m_iRetCOM = 0;
        //  control dll import
        const string strAPIDLL = "lib\\CPP_LibPetStore_PDSS.dll";
        const string strDriverDLL = "lib\\termb.dll";
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct IDCARD_ALL
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public char name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public char sex;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public char people;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public char birthday;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 70)]
            public char address;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
            public char number;	//中國公民身份證號碼 三個部分
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public char signdate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public char validtermOfStart;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public char validtermOfEnd;
        }

        [DllImport(strAPIDLL, CharSet = CharSet.Ansi)]
        static extern uint setlocale2(string sLocale);                              //1.設置 local，以解決 GB2312 的損盒字體，傳 "zh_CN" 或 ""。

        /// <summary>
        /// readCard and initialize treat a return of 1 from CVR_InitComm, CVR_Authenticate or
        /// CVR_Read_Content as success.
        /// </summary>
        [DllImport(strDriverDLL, CharSet = CharSet.Auto)]
        static extern int CVR_InitComm(Int32 Port);       //1.初始化設備。
        [DllImport(strDriverDLL, CharSet = CharSet.Auto)]
        static extern int CVR_Authenticate();             //認證卡片
        [DllImport(strDriverDLL, CharSet = CharSet.Auto)]
        static extern int CVR_Read_Content(int Active);   //4 直接取內建 SAM 的數值
        [DllImport(strDriverDLL, CharSet = CharSet.Auto)]
        static extern int CVR_CloseComm();                //關閉設備

        /// <summary>
        /// The caller passes the first element of a byte array by ref, so the driver gets that
        /// element's address and writes the text into the array; strLen is passed by reference as
        /// well.
        /// </summary>
        [DllImport(strDriverDLL, CharSet = CharSet.Ansi)]
        static extern int GetPeopleName(ref byte strTmp, ref int strLen);//姓名。
        [DllImport(strDriverDLL, CharSet = CharSet.Ansi)]
        static extern int GetPeopleNation(ref byte strTmp, ref int strLen); //民族。
        [DllImport(strDriverDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetPeopleBirthday(ref byte strTmp, ref int strLen);//生日。
        [DllImport(strDriverDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetPeopleAddress(ref byte strTmp, ref int strLen);	//地址。
        [DllImport(strDriverDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetPeopleIDCode(ref byte strTmp, ref int strLen);	//公民身份證號碼。
        [DllImport(strDriverDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetDepartment(ref byte strTmp, ref int strLen);           
        [DllImport(strDriverDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetStartDate(ref byte strTmp, ref int strLen);	
        [DllImport(strDriverDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetEndDate(ref byte strTmp, ref int strLen);  
        [DllImport(strDriverDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetPeopleSex(ref byte strTmp, ref int strLen);

        [DllImport(strDriverDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int CVR_GetSAMID(ref byte strTmp);	//安全模块号。
        [DllImport(strDriverDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetManuID(ref byte strTmp);

        /// <summary>
        /// Returns null when initialization, card authentication or content reading fails, and
        /// otherwise the nine strings from FillData; each outcome is also printed to the console.
        /// </summary>
        public string[] readCard()
        {
            #region Test Code
            // Only prints locale and language settings to the console; nothing here feeds the card
            // read that follows.
            StringBuilder lpLocaleName = new StringBuilder();
            int ret = Win32_MUIHelper.GetUserDefaultLocaleName(lpLocaleName, 85);
            System.Console.WriteLine("GetUserDefaultLocaleName(): Ret = {0}: LocaleName = {1}", ret, lpLocaleName);
            ret = Win32_MUIHelper.GetSystemDefaultLocaleName(lpLocaleName, 85);
            System.Console.WriteLine("GetSystemDefaultLocaleName(): Ret = {0}: LocaleName = {1}", ret, lpLocaleName);
            ret = Win32_MUIHelper.GetUserDefaultUILanguage();
            System.Console.WriteLine("GetUserDefaultUILanguage(): Ret = {0}", ret);
            ret = Win32_MUIHelper.GetSystemDefaultLangID();
            System.Console.WriteLine("GetSystemDefaultLangID(): Ret = {0}", ret);
            ret = Win32_MUIHelper.GetUserDefaultLangID();
            System.Console.WriteLine("GetUserDefaultLangID(): Ret = {0}", ret);
            ret = Win32_MUIHelper.GetThreadUILanguage();
            System.Console.WriteLine("GetThreadUILanguage(): Ret = {0}", ret);

            StringBuilder sb = new StringBuilder(255);
            ret = Win32_LocaleHelper.GetLocaleInfo(2048, 1, sb, 255);
            System.Console.WriteLine("GetLocaleInfo(): LCTYPE=1, value={0}", sb);
            ret = Win32_LocaleHelper.GetLocaleInfo(2048, 2, sb, 255);
            System.Console.WriteLine("GetLocaleInfo(): LCTYPE=2, value={0}", sb);
            ret = Win32_LocaleHelper.GetLocaleInfo(2048, 3, sb, 255);
            System.Console.WriteLine("GetLocaleInfo(): LCTYPE=3, value={0}", sb);
            ret = Win32_LocaleHelper.GetLocaleInfo(2048, 4, sb, 255);
            System.Console.WriteLine("GetLocaleInfo(): LCTYPE=4, value={0}", sb);
            #endregion Test Code

            // On this path the try/finally below is never entered, so CVR_CloseComm is not called;
            // initialize has already reset the flag itself.
            if (initialize() == false)
                return null;
            else
            {
                try
                {
                    if (m_iRetCOM == 1 || m_iRetUSB == 1)
                    {
                        // The card must authenticate before its content is read, and FillData is
                        // reached only after both calls return 1.
                        int iRet = CVR_Authenticate();								//認證
                        if (iRet == 1)
                        {
                            iRet = CVR_Read_Content(4);							//直-取內建SAM值
                            if (iRet == 1)
                            {
                                System.Console.WriteLine("读卡操作成功！");
                                // The array is built before the finally block runs, so every field
                                // getter executes while the device is still open, and it is closed
                                // right after.
                                return FillData();
                            }
                            else {
                                System.Console.WriteLine("读卡操作失败！");
                            }
                        }
                        else
                        {
                            System.Console.WriteLine("未放卡或卡片放置不正确");
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("初始化失败！");
                    }
                }
                finally
                {
                    // Runs on every path past initialize, including the successful return;
                    // clearing the flag makes the next readCard probe the ports again instead of
                    // taking initialize's early return.
                    CVR_CloseComm();			//關閉設備
                    m_IsInitialized = false;
                }
                return null;
            }
        }

        #region ChineseCitizenCard
        /// <summary>
        /// Needs a successful CVR_Read_Content first. Returns name, sex, nation, birthday, address,
        /// ID code, department, start date and end date in that order; the SAM id is only printed.
        /// </summary>
        private string[] FillData()
        {
            System.Text.Encoding codeEncoding = System.Text.Encoding.GetEncoding("GB2312");

            byte[] strTmpName = new byte[30];
            int strLen = 30;
            // The getters' return codes are not checked; a buffer the driver leaves untouched
            // stays all zero and decodes to an empty string.
            GetPeopleName(ref strTmpName[0], ref strLen);

            byte[] strTmpID = new byte[36];
            strLen = 36;
            GetPeopleIDCode(ref strTmpID[0], ref strLen);

            byte[] strTmpNation = new byte[30];
            strLen = 3;
            GetPeopleNation(ref strTmpNation[0], ref strLen);

            byte[] strTmpStartDate = new byte[30];
            strLen = 16;
            GetStartDate(ref strTmpStartDate[0], ref strLen);

            byte[] strTmpBirthday = new byte[30];
            strLen = 16;
            GetPeopleBirthday(ref strTmpBirthday[0], ref strLen);

            byte[] strTmpAddress = new byte[70];
            strLen = 70;
            GetPeopleAddress(ref strTmpAddress[0], ref strLen);

            byte[] strTmpEndDate = new byte[30];
            strLen = 16;
            GetEndDate(ref strTmpEndDate[0], ref strLen);

            byte[] strTmpDepartment = new byte[30];
            strLen = 30;
            GetDepartment(ref strTmpDepartment[0], ref strLen);

            byte[] strTmpPeopleSex = new byte[30];
            strLen = 3;
            GetPeopleSex(ref strTmpPeopleSex[0], ref strLen);

            byte[] strTmpSamID = new byte[32];
            CVR_GetSAMID(ref strTmpSamID[0]);
            // Name and address use Trim('\0'), which strips NULs only at the ends, while the other
            // fields drop every NUL with Replace and then trim spaces. For example, a 30-byte
            // buffer with 4 bytes written decodes under GB2312 to 2 characters plus 26 NULs, and
            // either form reduces it to those 2 characters.
            System.Console.WriteLine("地址 = {0} ", codeEncoding.GetString(strTmpAddress).Trim('\0'));

            System.Console.WriteLine("性別 = {0} ", codeEncoding.GetString(strTmpPeopleSex).Replace("\0", "").Trim());

            System.Console.WriteLine("生日 = {0} ", codeEncoding.GetString(strTmpBirthday).Replace("\0", "").Trim());

            System.Console.WriteLine("signdate = {0} ", codeEncoding.GetString(strTmpDepartment).Replace("\0", "").Trim());

            System.Console.WriteLine("CardID = {0} ", codeEncoding.GetString(strTmpID).Replace("\0", "").Trim());

            System.Console.WriteLine("姓名 = {0} ", codeEncoding.GetString(strTmpName).Trim('\0'));

            System.Console.WriteLine("民族 = {0} ", codeEncoding.GetString(strTmpNation).Replace("\0", "").Trim());

            System.Console.WriteLine("安全模块号 = {0} ", codeEncoding.GetString(strTmpSamID).Replace("\0", "").Trim());

            System.Console.WriteLine("有效期間 = {0} ", codeEncoding.GetString(strTmpStartDate).Replace("\0", "").Trim() + "-" + codeEncoding.GetString(strTmpEndDate).Replace("\0", "").Trim());
            return new string[] { codeEncoding.GetString(strTmpName).Trim('\0'), codeEncoding.GetString(strTmpPeopleSex).Replace("\0", "").Trim(),
                codeEncoding.GetString(strTmpNation).Replace("\0", "").Trim(), codeEncoding.GetString(strTmpBirthday).Replace("\0", "").Trim(),
                codeEncoding.GetString(strTmpAddress).Trim('\0'), codeEncoding.GetString(strTmpID).Replace("\0", "").Trim(),
                codeEncoding.GetString(strTmpDepartment).Replace("\0", "").Trim(), codeEncoding.GetString(strTmpStartDate).Replace("\0", "").Trim(),
                codeEncoding.GetString(strTmpEndDate).Replace("\0", "").Trim() };
        }
        #endregion

        #region debug
        /// <summary>
        /// Set at the start of initialize, so IsInitialized already reads true while ports are
        /// still being probed; it goes back to false on failure and after each readCard.
        /// </summary>
        private volatile bool m_IsInitialized = false;
        /// <summary>
        /// Returns true at once when already flagged. Otherwise it tries ports 1001 through 1016
        /// and stops at the first that returns 1; only if none does, it tries ports 1 through 4. It
        /// succeeds if either loop found a port, and an exception from a driver call is printed and
        /// counted as failure.
        /// </summary>
        private bool initialize()
        {
			if(IsInitialized)return true;
			
            m_IsInitialized = true;
            try
            {
                int i;

                // Example: if CVR_InitComm(1001) returns 0 and CVR_InitComm(1002) returns 1, the
                // loop stops with m_iRetUSB = 1 and the second range is skipped.
                for (i = 1001; i <= 1016; i++)
                {
                    m_iRetUSB = CVR_InitComm(i);	//發送USB 端口初始化,其端口不在1001就1002,後面的讀取卡片就失敗
                    if (m_iRetUSB == 1)
                    {
                        break;		//端口返回1是成功
                    }
                }

                if (m_iRetUSB != 1) {
                    for (i = 1; i <= 4; i++) {
                        m_iRetCOM = CVR_InitComm(i);
                        if (m_iRetCOM == 1) {
                            break;		//端口返回1是成功
                        }
                    }    
                }
                

                if (m_iRetCOM == 1 || m_iRetUSB == 1)
                {
                    System.Console.WriteLine("初始化成功！");
                    return true;
                }
                else
                    System.Console.WriteLine("初始化失败！");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            m_IsInitialized = false;
            return false;
        }

        public bool IsInitialized
        {
            get
            {
                return m_IsInitialized;
            }
        }

        /// <summary>
        /// Works only during a WCF operation: outside one, OperationContext.Current is null and the
        /// next line throws; a missing remote-endpoint property likewise leaves endpoint null.
        /// </summary>
        public string ClientIP
        {
            get
            {
                OperationContext context = OperationContext.Current;
                MessageProperties prop = context.IncomingMessageProperties;
                RemoteEndpointMessageProperty endpoint = prop[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                string ip = endpoint.Address;
                return (ip);
            }
        }

        /// <summary>
        /// Looks up PetStore_PDSS_eCardApp in the Spring.NET context on every access; the as cast
        /// yields null if that object does not implement IPetStore_PDSS_eCard.
        /// </summary>
        public vs.com.dalbero.pdss.pet_store.itf.IPetStore_PDSS_eCard IMyApp
        {
            get{
                return (Spring.Context.Support.ContextRegistry.GetContext().GetObject("PetStore_PDSS_eCardApp") as vs.com.dalbero.pdss.pet_store.itf.IPetStore_PDSS_eCard);
            }
        }

        //WCF REST Feature: </SOAP-ENV:Header>
        public string DCISoapHeaderNode
        {
            // FindHeader returns -1 when no header has this name and namespace, which becomes a
            // KeyNotFoundException; otherwise the header body is read as a string.
            get
            {
                int idx = OperationContext.Current.IncomingMessageHeaders.FindHeader("DCISoapHeader", "http://skytiger.dalbero.com/ISkyTiger_MACListImporter");
                if (idx >= 0)
                    return (OperationContext.Current.IncomingMessageHeaders.GetHeader<string>(idx)).ToString();
                else
                    throw new KeyNotFoundException("DCISoapHeader is missing !");
            }
            // Always throws, so the property can only be read.
            set{
                throw new NotImplementedException("DCISoapHeaderNode: there is no set accessor");
            }
        }
        #endregion debug
    }
}

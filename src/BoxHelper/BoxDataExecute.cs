using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RWXComLibrary.APISdk.EnumData;
using RWXComLibrary.APISdk.ServiceAPI;
using RWXComLibrary.APISdk.Model.UCenterOutput;
using quaravel.IntegratedMarketing.Core.Service;
using quaravel.IntegratedMarketing.Core.Util;
using quaravel.IntegratedMarketing.Core;
using Newtonsoft.Json;
using CodeTitans.JSon;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;

namespace BoxHelper
{
    public static class BoxDataExecute
    {
        /// <summary>
        /// Shared state for every static method here: the login and OEM methods fill it, and UI
        /// code reads it.
        /// </summary>
        public static BoxDataEntity boxData = new BoxDataEntity();

        /// <summary>
        /// 当前软件版本
        /// <pr>Create Date: 2013-7-31</pr>
        /// <pr>Modify Date: 2013-7-31</pr>
        /// </summary>
        public static string sVersion = "1.7";

        /// <summary>
        /// Empty until assigned elsewhere; isIxnobex compares it against a fixed list.
        /// </summary>
        public static string sAgentid = "";

        public static string getAgentid_Url = "http://api.vendor-portal.example/CommonAPI/getagentid.ashx?username=";

        #region 获取OEM信息
        /// <summary>
        /// 获取OEM信息
        /// <pr>Create Date: 2013-7-31</pr>
        /// <pr>Modify Date: 2013-7-31</pr>
        /// </summary>
        /// <returns></returns>
        public static bool getOemInfo()
        {
            // Excute
            OutputForOem Output = OemUtil.GetOemInfo(boxData.sSoftId, 0);

            // The error state is reset on every call, so a failure message from an earlier call
            // does not carry over into a later success.
            boxData.sErrorState = "正常";
            if (Output.ExcuteCode != Enum_ExcuteCode.OK)
            {
                boxData.sErrorState = "错误,软件信息获取失败:" + Output.ExcuteCode;
                return false;
            }


            // The Dictionary indexer throws KeyNotFoundException if the OEM settings have no "box"
            // section, unlike the TryGetValue helpers used below.
            Dictionary<string, string> OemJsonData = Output.dictOemSetting["box"];

            // The helper already returns "" for a missing key; the ?? also turns a key stored with
            // a null value into "".
            boxData.sOEM_HelpLink = GetTryDictionaryValue(OemJsonData, "HelpLink") ?? "";
            boxData.sOEM_Title = GetTryDictionaryValue(OemJsonData, "Title") ?? "";
            boxData.sOEM_WebSite = GetTryDictionaryValue(OemJsonData, "Website") ?? "";
            boxData.sOEM_RegLink = GetTryDictionaryValue(OemJsonData, "reglink") ?? "";
            boxData.sOEM_ForgetPWLink = GetTryDictionaryValue(OemJsonData, "ForgetPWLink") ?? "";
            boxData.sOEM_ChangePWLink = GetTryDictionaryValue(OemJsonData, "changepwlink") ?? "";
            boxData.CustomName = GetTryDictionaryValue(OemJsonData, "custommenuname") ?? "";
            boxData.IsCustomName = GetTryDictionaryValue(OemJsonData, "enablecustommenuname") ?? "";
            boxData.AdLink = GetTryDictionaryValue(OemJsonData, "AdLink") ?? "";
            // This is stored for getBoxInfo, which reads per-product OEM names from it.
            boxData.OemInfo = Output;

            // Announcement lists are copied into boxData only after OEM loading succeeds; an early
            // false return leaves them unset.
            DeEncoderJsonForListAnnounceItem();

            return true;
        }
        #endregion

        #region 获取盒子登录信息
        /// <summary>
        /// 获取盒子登录信息
        /// <pr>Create Date: 2013-7-31</pr>
        /// <pr>Modify Date: 2013-7-31</pr>
        /// </summary>
        /// <returns></returns>
        public static Enum_ExcuteCode getBoxInfo()
        {
            // The password is sent as it is held in boxData, which ReadInfo fills from the saved
            // config.
            OutputForUpdateAPIForBox Output = AccountValidateUtil.LoginForBox(boxData.sUserName, boxData.sPassword, 0, boxData.sSoftId);

            boxData.sErrorState = "正常";
            if (Output.ExcuteCode != Enum_ExcuteCode.OK)
            {
                boxData.sErrorState = "错误,登录失败:" + Output.ExcuteCode;
                return Output.ExcuteCode;
            }

            // The user is marked as paid if any SoftPerm entry has ProUser "1", including the
            // "box" entry that the product loop below skips.
            boxData.sUserLevel = "免费用户";
            foreach (var item in Output.SoftPerm)
            {
                if (Output.SoftPerm[item.Key].ProUser == "1")
                {
                    boxData.sUserLevel = "收费用户";
                    break;
                }
            }

            boxData.sServerTime = Output.ServerTime;


            // 解析登录数据
            List<ProductInfo> lstProductInfo = new List<ProductInfo>();
            // Builds one ProductInfo per permission entry except "box". For example, entries {box,
            // A, B} give two products.
            foreach (KeyValuePair<string, SoftPermEntityForBox> item in Output.SoftPerm)
            {
                if (item.Key == "box")
                { continue; }

                ProductInfo pInfo = new ProductInfo();
                pInfo.sProductId = item.Key;
                pInfo.isEnabled = false;
                pInfo.iFontColorTrans = 0;
                pInfo.sProductName = item.Value.SoftName;
                // For OEM-agent products the name comes from the OEM section keyed by product id,
                // with the SoftName as fallback. This needs boxData.OemInfo from getOemInfo; if it
                // is null, this line throws.
                if (item.Value.IsOemAgent == "1")
                {
                    // If the product id has no OEM section, the inner lookup returns null and the
                    // outer one returns "" for the null dictionary, so the server name is kept.
                    string sProName = GetTryDictionaryValue(GetTryDictionaryValue(boxData.OemInfo.dictOemSetting, pInfo.sProductId), "SoftName");
                    if (!string.IsNullOrEmpty(sProName))
                    {
                        pInfo.sProductName = sProName;
                    }
                    pInfo.isEnabled = true;
                    pInfo.iFontColorTrans = 255;
                }

                pInfo.sProductState = "未开通";
                pInfo.isOpen = false;
                if (item.Value.ProUser == "1")
                {
                    pInfo.sProductState = "已收费开通";
                    pInfo.isOpen = true;
                }

                lstProductInfo.Add(pInfo);
            }

            boxData.lstProductInfo = lstProductInfo;
            return Output.ExcuteCode;
        }

        /// <summary>
        /// Returns "" for a null dictionary or a missing key; a key stored with a null value comes
        /// back as null.
        /// </summary>
        private static string GetTryDictionaryValue(Dictionary<string, string> dict, string sKey)
        {
            if (dict == null)
            { return ""; }
            string sValue = "";
            if (!dict.TryGetValue(sKey, out sValue))
            { return ""; }
            return sValue;
        }

        /// <summary>
        /// Unlike the string overload, this does not check dict for null; it returns null when the
        /// key is absent.
        /// </summary>
        private static Dictionary<string, string> GetTryDictionaryValue(Dictionary<string, Dictionary<string, string>> dict, string sKey)
        {
            Dictionary<string, string> sValue = null;
            if (!dict.TryGetValue(sKey, out sValue))
            { return null; }
            return sValue;
        }
        #endregion

        #region 保存登录数据
        /// <summary>
        /// Writes m_OtherConfig as it currently stands; callers update its fields before calling
        /// this.
        /// </summary>
        public static void SaveInfo()
        {
            String sLoginOtherConfigFilePath = Path.Combine(PathService.PublicDataPath, "LoginWindow_OtherConfig.cfg");

            ConfigXML.Serialize(sLoginOtherConfigFilePath, m_OtherConfig);
        }

        /// <summary>
        /// Holds the saved login options; ReadInfo replaces it with whatever deserialization
        /// returns.
        /// </summary>
        public static SoftLoginOtherConfig m_OtherConfig = new SoftLoginOtherConfig();

        public static void ReadInfo()
        {
            String sLoginOtherConfigFilePath = Path.Combine(PathService.PublicDataPath, "LoginWindow_OtherConfig.cfg");
            // When deserialization yields null, the boxData login fields keep their previous
            // values.
            m_OtherConfig = ConfigXML.Deserialize<SoftLoginOtherConfig>(sLoginOtherConfigFilePath);
            if (m_OtherConfig != null)
            {
                boxData.sUserName = m_OtherConfig.UserName;
                boxData.sPassword = m_OtherConfig.Password;
                boxData.isSaveLogin = m_OtherConfig.SavePassword;
            }
        }
        #endregion

        #region 解析公告数据 Base64编码
        /// <summary>
        /// 判断字符串是不是Base64编码
        /// </summary>
        /// <param name="input">字符串</param>
        /// <returns></returns>
        public static bool IsBase64Formatted(string input)
        {
            // Any decoding exception, including one for null input, is treated as not Base64.
            try
            {
                Convert.FromBase64String(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Decodes twice, once to test and once to use. Returns "" for input that is not Base64 and
        /// reads the bytes as UTF-8.
        /// </summary>
        public static string DeEncoderBase64(string str)
        {
            if (IsBase64Formatted(str))
            {
                byte[] bytes = Convert.FromBase64String(str);

                string s = System.Text.Encoding.UTF8.GetString(bytes);

                return s;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 将字符串的Unicode转换成中文(GB码)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string UnicodeToGB(string text)
        {
            MatchCollection mc = Regex.Matches(text, @"\\u([\w]{4})");
            if (mc != null && mc.Count > 0)
            {
                foreach (Match cm in mc)
                {
                    string c = cm.Value;
                    string word = c.Substring(2);
                    byte[] ch = new byte[2];
                    int a = Convert.ToInt32(word.Substring(0, 2), 16);
                    int b = Convert.ToInt32(word.Substring(2), 16);
                    ch[0] = (byte)b;
                    ch[1] = (byte)a;
                    // Replace swaps every copy of the escape at once, so a repeated match later
                    // finds nothing left to replace.
                    text = text.Replace(c, Encoding.Unicode.GetString(ch));
                }
            }
            return text;
        }

        /// <summary>
        /// True only when sAgentid is one of the three listed ids.
        /// </summary>
        public static bool isIxnobex()
        {
            List<string> list = new List<string> { "125135", "125748", "137301" };
            if (list.Contains(sAgentid))
            {
                return true;
            }
            return false;
        }


        public static List<userInfo> userInfoList { get; set; }
        public static void getUserCenterInfo()
        {
            // The list is recreated on each call, so a failed fetch leaves it empty rather than
            // stale.
            userInfoList = new List<userInfo>();
            var list = new List<string> { "YY营销软件", "企业QQ营销软件", "QQ营销软件专业版", "QQ营销软件标准版", "邮件营销软件", "营销QQ辅助软件", "不加群提取群成员软件" ,"客户综合采集软件", "微信营销软件（PC版）", "QQ综合采集软件" };
            string result = GetUrl.GetUrlText(new Uri(string.Format("http://vendor-portal.example//index.php?m=home&c=UserSoftInterface&a=UserSoft&username={0}", boxData.sUserName)));
            if (result == null) //用户中心无法访问
                return;
            result = UnicodeToGB(result);
            JSonReader reader = new JSonReader();
            reader.ReadAsJSonObject(result);
            var list1 = JsonConvert.DeserializeObject<List<userInfo>>(result);
            if (list1 != null)
            {
                foreach (var item in list1)
                {
                    // Only names on the fixed list are kept; duplicates returned by the server are
                    // all kept.
                    if (list.Contains(item.SoftName))
                    {
                        userInfoList.Add(item);
                    }
                }

                // Adds a free placeholder for each listed product the server did not return. The
                // pro and standard editions count as one: if either is present, the other is not
                // added. For example, a reply with only the standard edition yields 1 + 8
                // placeholders = 9 entries.
                foreach (var softname in list)
                {

                    if (!userInfoList.Any(c => c.SoftName == softname))
                    {
                        if (softname == "QQ营销软件专业版" && userInfoList.Any(c => c.SoftName == "QQ营销软件标准版"))
                            continue;
                        if (softname == "QQ营销软件标准版" && userInfoList.Any(c => c.SoftName == "QQ营销软件专业版"))
                            continue;
                        // Placeholders expire tomorrow (yyyy-MM-dd) with Days "0".
                        userInfoList.Add(new userInfo { SoftName = softname, ProUser = "免费", ExpiryTime = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"), Days = "0" });
                    }
                }
            }
        }

        /// <summary>
        /// Shape of the agent-id JSON reply; its field name must match the JSON key.
        /// </summary>
        public class agentid
        {
            public string AgentID;
        }

        /// <summary>
        /// Fields are filled by JSON deserialization from the user-center reply or by placeholders.
        /// </summary>
        public class userInfo
        {
            public string ProUser;
            public string ExpiryTime;
            public string Days;
            public string SoftName;
        }

        public static string getAgentid(string username)
        {
            string AgentID = "";
            try
            {
                // Interaction.GetSetting returns "" when the key is missing, which triggers the
                // remote lookup and caching below.
                AgentID = GetSetting(username);
                if (AgentID == "")
                {
                    // The id fetched from the service is cached under the user name, so later
                    // calls skip the network.
                    AgentID = JsonConvert.DeserializeObject<agentid>(ValidateNetwork.GetURLText(getAgentid_Url + username)).AgentID;
                    SaveSetting(username, AgentID);
                }
            }
            catch
            {
                // Any failure, whether network, parsing or a null reply, falls back to this id,
                // which is also on the isIxnobex list.
                AgentID = "125135";
            }
            return AgentID;
        }

        /// <summary>
        /// Stored under application "box", section "userinfo", keyed by user name.
        /// </summary>
        public static void SaveSetting(string key, string value)
        {
            Interaction.SaveSetting("box", "userinfo", key, value);
        }
        public static string GetSetting(string key)
        {
            return Interaction.GetSetting("box", "userinfo", key);
        }

        /// <summary>
        /// The single shared record of login input, OEM branding, announcements and product states.
        /// </summary>
        public class BoxDataEntity
        {
            public string sSoftId { get; set; }

            public string sUserName { get; set; }
            public string sPassword { get; set; }

            public string sUserLevel { get; set; }

            public string sServerTime { get; set; }

            /// <summary>
            /// 皮肤主题
            /// <pr>Create Date: 2013-7-31</pr>
            /// <pr>Modify Date: 2013-7-31</pr>
            /// </summary>
            public string sOEM_Theme { get; set; }

            /// <summary>
            /// 标题
            /// <pr>Create Date: 2013-7-31</pr>
            /// <pr>Modify Date: 2013-7-31</pr>
            /// </summary>
            public string sOEM_Title { get; set; }

            /// <summary>
            /// 盒子名称
            /// <pr>Create Date: 2013-7-31</pr>
            /// <pr>Modify Date: 2013-7-31</pr>
            /// </summary>
            public string sOEM_BoxName { get; set; }

            public string sOEM_AnnounceLink { get; set; }

            private string SOEM_ANewsLink;
            public string sOEM_ANewsLink
            {
                get { return SOEM_ANewsLink; }
                set { SOEM_ANewsLink = value; }
            }

            private string SOEM_BNewsLink;
            public string sOEM_BNewsLink
            {
                get { return SOEM_BNewsLink; }
                set { SOEM_BNewsLink = value; }
            }

            public string sOEM_ProductNameUrl { get; set; }
            public string sOEM_WebSite { get; set; }
            public string sOEM_HelpLink { get; set; }

            public string sErrorState { get; set; }

            public string sOEM_RegLink { get; set; }
            public string sOEM_BuyLink { get; set; }
            public string sOEM_ChangePWLink { get; set; }
            public string sOEM_ForgetPWLink { get; set; }
            public string CustomName { get; set; }
            public string IsCustomName { get; set; }
            public string AdLink { get; set; }

            public bool isSaveLogin { get; set; }

            public List<RWXComLibrary.Service.AnnounceItem> Announces_NoPop { get; set; }

            public List<RWXComLibrary.Service.AnnounceItem> Announces_Pop { get; set; }

            /// <summary>
            /// Starts as an empty list, so readers can iterate it before getBoxInfo replaces it.
            /// </summary>
            public List<ProductInfo> lstProductInfo = new List<ProductInfo>();

            /// <summary>
            /// Full OEM reply kept for product-name lookups in getBoxInfo.
            /// </summary>
            public OutputForOem OemInfo;
        }

        /// <summary>
        /// One display row per product permission, built in getBoxInfo.
        /// </summary>
        public class ProductInfo
        {
            public string sProductId;
            public string sProductState;
            /// <summary>
            /// Set together with iFontColorTrans: false with 0 for ordinary products, true with 255
            /// for OEM-agent products.
            /// </summary>
            public bool isEnabled;
            public string sProductName;
            public int iFontColorTrans;
            /// <summary>
            /// True, together with the paid state text, only when ProUser is "1".
            /// </summary>
            public bool isOpen;
        }
        #endregion


        /// <summary>
        /// Points boxData at the shared announcement lists rather than copying them; a null source
        /// becomes a new empty list, so readers never see null.
        /// </summary>
        public static void DeEncoderJsonForListAnnounceItem()
        {
            if (PublicConst.RwxCom.Announce_Pop != null)
            {
                boxData.Announces_Pop = PublicConst.RwxCom.Announce_Pop;
            }
            else
            {
                boxData.Announces_Pop = new List<RWXComLibrary.Service.AnnounceItem>();
            }


            if (PublicConst.RwxCom.Announces_NoPop != null)
            {
                boxData.Announces_NoPop = PublicConst.RwxCom.Announces_NoPop;
            }
            else
            {
                boxData.Announces_NoPop = new List<RWXComLibrary.Service.AnnounceItem>();
            }
        }
    }
}

// Stand-in for RWXComLibrary, the maker's user-centre SDK (a sign-in and licence service).
// It answers in-process from the vendor data file (Stubs.VendorData) and answers unpaid:
// every soft has ProUser "0" unless a test itself calls AccountValidateUtil.SetPaid.
using System;
using System.Collections.Generic;
using RWXComLibrary.APISdk.EnumData;
using RWXComLibrary.APISdk.Model.UCenterOutput;
using RWXComLibrary.Service;
using Stubs;

namespace RWXComLibrary
{
    public class RWXComClass
    {
        public List<AnnounceItem> Announce_Pop
        {
            get { return Announces("1"); }
        }

        public List<AnnounceItem> Announces_NoPop
        {
            get { return Announces("0"); }
        }

        private static List<AnnounceItem> Announces(string isPop)
        {
            List<AnnounceItem> all = VendorData.Read<List<AnnounceItem>>("announces") ?? new List<AnnounceItem>();
            return all.FindAll(i => isPop.Equals(i.isPop));
        }
    }
}

namespace RWXComLibrary.Service
{
    public class AnnounceItem
    {
        public string isPop { get; set; }
    }
}

namespace RWXComLibrary.APISdk.EnumData
{
    public enum Enum_ExcuteCode
    {
        OK,
        UserNameEmpty,
        PasswordEmpty,
        UserNameOrPasswordError,
        SoftIdError,
    }
}

namespace RWXComLibrary.APISdk.Model.UCenterOutput
{
    public class OutputForOem
    {
        public Enum_ExcuteCode ExcuteCode;
        public Dictionary<string, Dictionary<string, string>> dictOemSetting;
    }

    public class SoftPermEntityForBox
    {
        public string ProUser;
        public string SoftName;
        public string IsOemAgent;
    }

    public class OutputForUpdateAPIForBox
    {
        public Enum_ExcuteCode ExcuteCode;
        public Dictionary<string, SoftPermEntityForBox> SoftPerm;
        public string ServerTime;
    }
}

namespace RWXComLibrary.APISdk.ServiceAPI
{
    public static class OemUtil
    {
        /// <summary>
        /// The OEM settings dictionaries of a soft id ("box" among them); SoftIdError for an unknown one.
        /// </summary>
        public static OutputForOem GetOemInfo(string SoftId, int Type)
        {
            Dictionary<string, Dictionary<string, Dictionary<string, string>>> oem =
                VendorData.Read<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>("oem");
            OutputForOem output = new OutputForOem { ExcuteCode = Enum_ExcuteCode.SoftIdError };
            if (oem != null && SoftId != null && oem.TryGetValue(SoftId, out output.dictOemSetting))
                output.ExcuteCode = Enum_ExcuteCode.OK;
            return output;
        }
    }

    public static class AccountValidateUtil
    {
        private static readonly HashSet<string> PaidSofts = new HashSet<string>();

        /// <summary>
        /// Marks a soft paid or unpaid for the logins that follow. Only tests call it.
        /// </summary>
        public static void SetPaid(string SoftKey, bool Paid)
        {
            if (Paid)
                PaidSofts.Add(SoftKey);
            else
                PaidSofts.Remove(SoftKey);
        }

        public static OutputForUpdateAPIForBox LoginForBox(string UserName, string Password, int Type, string SoftId)
        {
            OutputForUpdateAPIForBox output = new OutputForUpdateAPIForBox();
            Dictionary<string, string> accounts = VendorData.Read<Dictionary<string, string>>("accounts") ?? new Dictionary<string, string>();
            string known;
            if (string.IsNullOrEmpty(UserName))
                output.ExcuteCode = Enum_ExcuteCode.UserNameEmpty;
            else if (string.IsNullOrEmpty(Password))
                output.ExcuteCode = Enum_ExcuteCode.PasswordEmpty;
            else if (!accounts.TryGetValue(UserName, out known) || known != Password)
                output.ExcuteCode = Enum_ExcuteCode.UserNameOrPasswordError;
            else
                output.ExcuteCode = OemUtil.GetOemInfo(SoftId, Type).ExcuteCode;
            if (output.ExcuteCode != Enum_ExcuteCode.OK)
                return output;

            output.SoftPerm = VendorData.Read<Dictionary<string, SoftPermEntityForBox>>("softs") ?? new Dictionary<string, SoftPermEntityForBox>();
            foreach (KeyValuePair<string, SoftPermEntityForBox> soft in output.SoftPerm)
                soft.Value.ProUser = PaidSofts.Contains(soft.Key) ? "1" : "0";
            output.ServerTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return output;
        }
    }
}

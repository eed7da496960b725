// The box's login flow as its window runs it, on the console: BoxLogin.exe [user password]
using System;
using BoxHelper;
using quaravel.IntegratedMarketing.Core;
using quaravel.IntegratedMarketing.Core.Service;
using RWXComLibrary.APISdk.EnumData;

namespace BoxLogin
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            BoxDataExecute.BoxDataEntity box = BoxDataExecute.boxData;
            // ReadInfo runs before the arguments are applied, so a user name and password given on
            // the command line take the place of a saved login instead of being overwritten by it.
            BoxDataExecute.ReadInfo();
            if (args.Length >= 2)
            {
                box.sUserName = args[0];
                box.sPassword = args[1];
            }
            box.sSoftId = PublicConst.SoftID.ToString();

            // Each step stops at its first failure and exits with 1, printing the sErrorState that
            // the failing call leaves. getOemInfo must succeed before getBoxInfo is tried.
            if (!BoxDataExecute.getOemInfo())
                return Fail(box);
            Console.WriteLine("OEM title: " + box.sOEM_Title);

            if (BoxDataExecute.getBoxInfo() != Enum_ExcuteCode.OK)
                return Fail(box);
            Console.WriteLine("User {0}: {1}, server time {2}", box.sUserName, box.sUserLevel, box.sServerTime);
            foreach (BoxDataExecute.ProductInfo product in box.lstProductInfo)
                Console.WriteLine("  {0}: {1}", product.sProductName, product.sProductState);

            // The agent id is looked up only after a successful login and is stored in the static
            // sAgentid.
            BoxDataExecute.sAgentid = BoxDataExecute.getAgentid(box.sUserName);
            Console.WriteLine("Agent id: " + BoxDataExecute.sAgentid);

            BoxDataExecute.getUserCenterInfo();
            Console.WriteLine("User centre software:");
            foreach (BoxDataExecute.userInfo soft in BoxDataExecute.userInfoList)
                Console.WriteLine("  {0}: {1}, expires {2}", soft.SoftName, soft.ProUser, soft.ExpiryTime);

            // SaveInfo persists what m_OtherConfig holds, so m_OtherConfig is assigned first. The
            // ReadInfo test shows the user name and password being read back afterwards.
            BoxDataExecute.m_OtherConfig = new SoftLoginOtherConfig { UserName = box.sUserName, Password = box.sPassword, SavePassword = true };
            BoxDataExecute.SaveInfo();
            return 0;
        }

        private static int Fail(BoxDataExecute.BoxDataEntity box)
        {
            Console.WriteLine(box.sErrorState);
            return 1;
        }
    }
}

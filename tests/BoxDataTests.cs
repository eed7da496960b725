/*
 * Tests BoxDataExecute's login flow against the vendor data that TestSetup.UseTestData selects. In
 * that data AccountValidateUtil reports each soft unpaid unless SetPaid has marked it. The
 * constructor runs before every test and resets the static boxData to soft id 7 with a known
 * account, because all these methods read and write that shared state.
 */
using System;
using System.Linq;
using System.Text;
using BoxHelper;
using quaravel.IntegratedMarketing.Core.Service;
using RWXComLibrary.APISdk.EnumData;
using RWXComLibrary.APISdk.ServiceAPI;
using Xunit;

namespace Tests
{
    public class BoxDataTests
    {
        public BoxDataTests()
        {
            TestSetup.UseTestData();
            // The failure test below changes the password and then the soft id into values the
            // data does not accept.
            BoxDataExecute.boxData = new BoxDataExecute.BoxDataEntity { sSoftId = "7", sUserName = "tester", sPassword = "secret" };
        }

        [Fact]
        public void LoginListsTheProductsUnpaidUntilASoftIsPaid()
        {
            Assert.True(BoxDataExecute.getOemInfo());
            Assert.Equal("测试盒子", BoxDataExecute.boxData.sOEM_Title);
            Assert.Equal("http://help.test/", BoxDataExecute.boxData.sOEM_HelpLink);
            Assert.Equal("http://ad.test/", BoxDataExecute.boxData.AdLink);
            Assert.Single(BoxDataExecute.boxData.Announces_Pop);
            Assert.Equal(2, BoxDataExecute.boxData.Announces_NoPop.Count);

            Assert.Equal(Enum_ExcuteCode.OK, BoxDataExecute.getBoxInfo());
            Assert.Equal("免费用户", BoxDataExecute.boxData.sUserLevel);
            var products = BoxDataExecute.boxData.lstProductInfo;
            // Products are listed in the order agent, plain, and the assertions that follow index
            // them in that order.
            Assert.Equal(new[] { "agent", "plain" }, products.Select(p => p.sProductId));
            Assert.All(products, p => Assert.Equal("未开通", p.sProductState));
            Assert.Equal("代理品牌", products[0].sProductName);
            Assert.True(products[0].isEnabled);
            Assert.Equal("普通软件", products[1].sProductName);
            Assert.False(products[1].isEnabled);

            // SetPaid is static and shared by every test, so it is undone in a finally block even
            // if getBoxInfo throws, which keeps the other tests unpaid.
            AccountValidateUtil.SetPaid("plain", true);
            try
            {
                BoxDataExecute.getBoxInfo();
            }
            finally
            {
                AccountValidateUtil.SetPaid("plain", false);
            }
            // Paying for "plain" alone changes the user level and marks the second product as paid
            // and open.
            Assert.Equal("收费用户", BoxDataExecute.boxData.sUserLevel);
            Assert.Equal("已收费开通", BoxDataExecute.boxData.lstProductInfo[1].sProductState);
            Assert.True(BoxDataExecute.boxData.lstProductInfo[1].isOpen);
        }

        [Fact]
        public void AWrongPasswordOrSoftIdFails()
        {
            BoxDataExecute.boxData.sPassword = "wrong";
            Assert.NotEqual(Enum_ExcuteCode.OK, BoxDataExecute.getBoxInfo());
            Assert.StartsWith("错误,登录失败", BoxDataExecute.boxData.sErrorState);

            BoxDataExecute.boxData.sSoftId = "8";
            // An unknown soft id makes getOemInfo return false and set an error that begins with
            // 软件信息获取失败.
            Assert.False(BoxDataExecute.getOemInfo());
            Assert.StartsWith("错误,软件信息获取失败", BoxDataExecute.boxData.sErrorState);
        }

        [Fact]
        public void TheSavedLoginIsReadBack()
        {
            BoxDataExecute.m_OtherConfig = new SoftLoginOtherConfig { UserName = "saved", Password = "pw", SavePassword = true };
            BoxDataExecute.SaveInfo();
            // boxData is replaced before ReadInfo, so the values asserted next can only come from
            // what SaveInfo wrote.
            BoxDataExecute.boxData = new BoxDataExecute.BoxDataEntity();
            BoxDataExecute.ReadInfo();
            Assert.Equal("saved", BoxDataExecute.boxData.sUserName);
            Assert.Equal("pw", BoxDataExecute.boxData.sPassword);
            Assert.True(BoxDataExecute.boxData.isSaveLogin);
        }

        [Fact]
        public void AnnouncementTextIsDecoded()
        {
            Assert.Equal("公告", BoxDataExecute.DeEncoderBase64(Convert.ToBase64String(Encoding.UTF8.GetBytes("公告"))));
            // Text that is not Base64 fails the format check and decodes to an empty string
            // instead of throwing.
            Assert.False(BoxDataExecute.IsBase64Formatted("not base64!"));
            Assert.Equal("", BoxDataExecute.DeEncoderBase64("not base64!"));
        }
    }
}

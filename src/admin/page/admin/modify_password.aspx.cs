/*
 * Lets the logged-in administrator change their own password. The old password is encrypted and
 * compared with the stored value, then SetValue writes the encrypted new one, also updating any
 * Sys_Shop whose shopName equals the admin name. On success the top window is sent to the login
 * page. This page does not call CheckRole, so the login check in BasePage is its only check.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Model;
using Common;
using Common.Define;
using System.Linq.Expressions;

namespace quaveria.admin.page.admin
{
    public partial class modify_password : BasePage
    {
        private BaseDao<Sys_Admin> baseDao = new BaseDao<Sys_Admin>();
        BaseDao<Sys_Shop> shopBaseDao = new BaseDao<Sys_Shop>();
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // Set by BasePage during Init, before this handler runs.
                int id = sessionModel.id;
                Sys_Admin admin = baseDao.GetById(id);
                // The comparison is between encrypted forms, so it relies on Encrypt giving the
                // same output for the same input.
                if (admin.password == EncryPassword.Encrypt(txtPassword.Text))
                {
                    SetValue(admin);
                    bool result = baseDao.Update(admin);
                    if (result)//修改成功
                    {
                        // Uses top.location so the whole frameset reloads into login, where the
                        // new password must be entered.
                        PageHelper.StartScript("top.location.href='/admin/page/login.aspx'");
                    }
                    else
                    {
                        PageHelper.Alert("提示！", "修改失败！");
                    }

                }
                else
                {
                    PageHelper.Alert("提示！", "旧密码错误！！");
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        private void SetValue(Sys_Admin admin)
        {
            // The new password is read from the confirm box.
            admin.password = EncryPassword.Encrypt(txtNewPasswordConfirm.Text);
            // The shop row is saved here, before baseDao.Update(admin) runs in btnSubmit_Click.
            Sys_Shop shop = db.Sys_Shop.FirstOrDefault(s => s.shopName == admin.adminName); //同步修改正常供应点的密码
            if (shop != null)
            {
                shop.password = admin.password;
                shopBaseDao.Update(shop);
            }
        }
    }
}

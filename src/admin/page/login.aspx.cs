/*
 * Handles the admin login form. On first load, Bind prefills the user name from the "userInfo"
 * cookie if it has subkeys and sets the remember-me checkbox and hidden field to match. On submit,
 * the admin is looked up by name and encrypted password and stored in Session["id"]. The cookie is
 * then written or expired according to the posted rememberMe value, and the user is redirected to
 * index.aspx.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace quaveria.admin.page
{
    public partial class login : System.Web.UI.Page
    {
        quaveriaEntities db = new quaveriaEntities();
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                Bind();
            }
        }
        /// <summary>
        /// 页面绑定数据
        /// </summary>
        private void Bind()
        {
            try
            {
                HttpCookie myHttpCookie = Request.Cookies["userInfo"];
                // Any cookie with subkeys counts as remembered; otherwise every field is cleared
                // and the remember flags are set to off.
                if (myHttpCookie != null && myHttpCookie.HasKeys)
                {
                    // Reverses the UTF-8 UrlEncode used when the cookie is written below, so
                    // non-ASCII names round-trip intact.
                    txtName.Text = HttpUtility.UrlDecode(myHttpCookie["adminName"], Encoding.GetEncoding("UTF-8"));
                    chkRememberMe.Checked = true;
                    rememberMe.Value = "1";
                }
                else
                {
                    txtName.Text = "";
                    txtPassword.Text = "";
                    chkRememberMe.Checked = false;
                    rememberMe.Value = "0";
                }

            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                string adminName = txtName.Text.Trim();
                // The typed password is passed through EncryPassword.Encrypt and the result is
                // compared with the stored password column, so stored values must be in that same
                // encrypted form.
                string password = EncryPassword.Encrypt(txtPassword.Text.Trim());
                Sys_Admin admin = db.Sys_Admin.FirstOrDefault(a => a.adminName == adminName && a.password == password);
                if (admin != null)
                {
                    Session["id"] = admin.id;

                    // Reads the posted value named rememberMe (the hidden field), not
                    // chkRememberMe.Checked; only exactly "1" keeps the cookie, and any other
                    // value takes the expiry branch.
                    if (Request["rememberMe"] == "1")
                    {

                        //创建Cookies控件
                        HttpCookie myHttpCookie = new HttpCookie("userInfo");
                        myHttpCookie["id"] = admin.id.ToString();
                        myHttpCookie["adminName"] = HttpUtility.UrlEncode(admin.adminName, Encoding.GetEncoding("UTF-8"));

                        //设置过期时间
                        myHttpCookie.Expires = DateTime.MaxValue;
                        Response.Cookies.Add(myHttpCookie);
                    }
                    else
                    {
                        if (Request.Cookies["userInfo"] != null)
                        {
                            HttpCookie myHttpCookie = Request.Cookies["userInfo"];
                            // Setting an expiry in the past and sending the cookie back in the
                            // response makes the browser delete it.
                            myHttpCookie.Expires = DateTime.Now.AddDays(-1);
                            Response.Cookies.Add(myHttpCookie);
                            chkRememberMe.Checked = false;
                        }
                    }

                    Response.Redirect("index.aspx", false);

                }
                else
                {
                    PageHelper.Alert("错误！", "用户名或密码错误，请重试！");
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "登录失败，请重试！");
            }
        }
    }
}

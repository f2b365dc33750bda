namespace quaveria.admin.page.admin
{
    public partial class modify_password
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm modifyPasswordForm;
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        protected global::System.Web.UI.WebControls.TextBox txtNewPassword;
        protected global::System.Web.UI.WebControls.TextBox txtNewPasswordConfirm;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

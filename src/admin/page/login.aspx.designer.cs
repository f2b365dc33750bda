namespace quaveria.admin.page
{
    public partial class login
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm loginForm;
        protected global::System.Web.UI.WebControls.TextBox txtName;
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        protected global::System.Web.UI.WebControls.CheckBox chkRememberMe;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden rememberMe;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

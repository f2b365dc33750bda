namespace quaveria.admin.page.investment
{
    public partial class investment_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm investmentForm;
        protected global::System.Web.UI.WebControls.DropDownList ddlProv;
        protected global::System.Web.UI.WebControls.HiddenField hfdProv;
        protected global::System.Web.UI.WebControls.DropDownList ddlCity;
        protected global::System.Web.UI.WebControls.HiddenField hfdCity;
        protected global::System.Web.UI.WebControls.TextBox txtName;
        protected global::System.Web.UI.WebControls.TextBox txtPhone;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

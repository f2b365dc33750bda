namespace quaveria.admin.page.joinApply
{
    public partial class joinApply_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox txtName;
        protected global::System.Web.UI.WebControls.DropDownList ddlProv;
        protected global::System.Web.UI.WebControls.DropDownList ddlCity;
        protected global::System.Web.UI.WebControls.DropDownList ddlArea;
        protected global::System.Web.UI.WebControls.TextBox start;
        protected global::System.Web.UI.WebControls.TextBox end;
        protected global::System.Web.UI.WebControls.Button btnExcel;
    }
}

namespace quaveria.admin.page.investment
{
    public partial class investment_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList ddlProv;
        protected global::System.Web.UI.WebControls.DropDownList ddlCity;
    }
}

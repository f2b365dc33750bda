namespace quaveria.admin.page.shop
{
    public partial class shop_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList ddlIsView;
        protected global::System.Web.UI.WebControls.DropDownList ddlProv;
        protected global::System.Web.UI.WebControls.DropDownList ddlCity;
        protected global::System.Web.UI.WebControls.DropDownList ddlArea;
    }
}

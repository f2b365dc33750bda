namespace quaveria.admin.page.serviceType
{
    public partial class serviceType_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList ddlIsView;
    }
}

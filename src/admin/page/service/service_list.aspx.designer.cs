namespace quaveria.admin.page.service
{
    public partial class service_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList ddlServiceTypeId;
        protected global::System.Web.UI.WebControls.DropDownList ddlIsShelves;
    }
}

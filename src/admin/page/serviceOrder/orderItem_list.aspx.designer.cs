namespace quaveria.admin.page.serviceOrder
{
    public partial class orderItem_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}

namespace quaveria.admin.page.operLog
{
    public partial class operLogDtl_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}

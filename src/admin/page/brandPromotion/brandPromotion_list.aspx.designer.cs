namespace quaveria.admin.page.brandPromotion
{
    public partial class brandPromotion_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}

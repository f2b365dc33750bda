namespace quaveria.admin.page.bIndex
{
    public partial class index_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm indexForm;

        protected global::System.Web.UI.WebControls.HiddenField hfdcompanyPic;

        protected global::System.Web.UI.WebControls.HiddenField hfdmapPic;

        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

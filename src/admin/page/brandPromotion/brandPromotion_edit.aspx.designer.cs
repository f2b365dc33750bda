namespace quaveria.admin.page.brandPromotion
{
    public partial class brandPromotion_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm typeForm;

        protected global::System.Web.UI.WebControls.TextBox txtTitle;

        protected global::System.Web.UI.WebControls.HiddenField hfdpics1;

        protected global::System.Web.UI.WebControls.Label lblVideo;

        protected global::System.Web.UI.WebControls.HiddenField hfdVideo;

        protected global::System.Web.UI.WebControls.HiddenField hfdpics2;

        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

namespace quaveria.admin.page.baseSet
{
    public partial class baseSet_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm baseSetForm;

        protected global::System.Web.UI.WebControls.TextBox txtCancelDays;

        protected global::System.Web.UI.WebControls.TextBox txtPickDays;

        protected global::System.Web.UI.WebControls.TextBox txtEvaluateDays;

        protected global::System.Web.UI.WebControls.HiddenField hfdguanjunPic;

        protected global::System.Web.UI.WebControls.HiddenField hfdyajunPic;

        protected global::System.Web.UI.WebControls.HiddenField hfdjijunPic;

        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

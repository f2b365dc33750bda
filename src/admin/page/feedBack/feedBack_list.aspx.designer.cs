namespace quaveria.admin.page.feedBack
{
    public partial class feedBack_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox txtName;

        protected global::System.Web.UI.WebControls.TextBox start;

        protected global::System.Web.UI.WebControls.TextBox end;

        protected global::System.Web.UI.WebControls.Button btnExcel;
    }
}

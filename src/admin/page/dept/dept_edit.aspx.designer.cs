namespace quaveria.admin.page.dept
{
    public partial class dept_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm deptForm;

        protected global::System.Web.UI.WebControls.TextBox txtPName;

        protected global::System.Web.UI.WebControls.TextBox txtDeptName;

        protected global::System.Web.UI.WebControls.TextBox txtSort;

        protected global::System.Web.UI.WebControls.HiddenField hf;

        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

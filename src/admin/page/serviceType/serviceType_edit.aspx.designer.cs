namespace quaveria.admin.page.serviceType
{
    public partial class serviceType_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm serviceTypeForm;
        protected global::System.Web.UI.WebControls.TextBox txtServiceTypeName;
        protected global::System.Web.UI.WebControls.DropDownList ddlIsView;
        protected global::System.Web.UI.WebControls.TextBox txtSort;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

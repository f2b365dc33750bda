namespace quaveria.admin.page.service
{
    public partial class service_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm serviceForm;
        protected global::System.Web.UI.WebControls.DropDownList ddlServiceTypeId;
        protected global::System.Web.UI.WebControls.TextBox txtServiceName;
        protected global::System.Web.UI.WebControls.TextBox txtDescription;
        protected global::System.Web.UI.WebControls.TextBox txtServicePrice;
        protected global::System.Web.UI.WebControls.TextBox txtInitSalesVolume;
        protected global::System.Web.UI.WebControls.TextBox txtSalesVolume;
        protected global::System.Web.UI.WebControls.TextBox txtShowSalesVolume;
        protected global::System.Web.UI.WebControls.TextBox txtSort;
        protected global::System.Web.UI.WebControls.DropDownList ddlIsShelves;
        protected global::System.Web.UI.WebControls.HiddenField hfdservicePic;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

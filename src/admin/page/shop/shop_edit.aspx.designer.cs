namespace quaveria.admin.page.shop
{
    public partial class shop_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm shopForm;
        protected global::System.Web.UI.WebControls.TextBox txtShopName;
        protected global::System.Web.UI.WebControls.TextBox txtPhone;
        protected global::System.Web.UI.WebControls.TextBox txtTel;
        protected global::System.Web.UI.WebControls.TextBox txtBusinessDateTime;
        protected global::System.Web.UI.WebControls.DropDownList ddlProv;
        protected global::System.Web.UI.WebControls.HiddenField hfdProv;
        protected global::System.Web.UI.WebControls.DropDownList ddlCity;
        protected global::System.Web.UI.WebControls.HiddenField hfdCity;
        protected global::System.Web.UI.WebControls.DropDownList ddlArea;
        protected global::System.Web.UI.WebControls.HiddenField hfdArea;
        protected global::System.Web.UI.WebControls.TextBox txtAddress;
        protected global::System.Web.UI.WebControls.TextBox txtLnglat;
        protected global::System.Web.UI.WebControls.DropDownList ddlIsService;
        protected global::System.Web.UI.WebControls.DropDownList ddlIsView;
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        protected global::System.Web.UI.WebControls.HiddenField hfdlogo;
        protected global::System.Web.UI.WebControls.HiddenField hfdshopBanner;
        protected global::System.Web.UI.WebControls.HiddenField hfdshopDetail;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

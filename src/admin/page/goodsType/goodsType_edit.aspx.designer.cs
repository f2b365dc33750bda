namespace quaveria.admin.page.goodsType
{
    public partial class goodsType_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm goodsTypeForm;

        protected global::System.Web.UI.WebControls.TextBox txtPName;

        protected global::System.Web.UI.WebControls.TextBox txtGoodsTypeName;

        protected global::System.Web.UI.WebControls.DropDownList ddlIsView;

        protected global::System.Web.UI.WebControls.TextBox txtSort;

        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

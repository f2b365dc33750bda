namespace quaveria.admin.page.goods
{
    public partial class goods_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm goodsForm;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.DropDownList ddlTypeId;

        protected global::System.Web.UI.WebControls.DropDownList ddlSubTypeId;

        protected global::System.Web.UI.WebControls.TextBox txtGoodsName;

        protected global::System.Web.UI.WebControls.TextBox txtDescription;

        protected global::System.Web.UI.WebControls.TextBox txtGoodsPrice;

        protected global::System.Web.UI.WebControls.TextBox txtSort;

        protected global::System.Web.UI.WebControls.DropDownList ddlIsShelves;

        protected global::System.Web.UI.WebControls.HiddenField hfdgoodsBanner;

        protected global::System.Web.UI.WebControls.HiddenField hfdgoodsDetail;

        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}

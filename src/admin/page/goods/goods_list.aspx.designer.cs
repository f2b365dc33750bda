namespace quaveria.admin.page.goods
{
    public partial class goods_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.DropDownList ddlTypeId;

        protected global::System.Web.UI.WebControls.DropDownList ddlSubTypeId;

        protected global::System.Web.UI.WebControls.DropDownList ddlIsShelves;
    }
}

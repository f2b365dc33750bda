/*
 * Fills the filters of the goods list page: the category, sub-category and on-shelf dropdowns. The
 * first load restores the category and sub-category from the typeIdP and subTypeIdP query values.
 * Changing the category reloads the sub-category list with that category's undeleted children.
 * Every request, postbacks included, first passes the role check for this page's path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Common.API;
using Common.Define;
using Configure = Common.Define.Configure;
using Model;

namespace quaveria.admin.page.goods
{
    public partial class goods_list : BasePage
    {
        public bool isCheck = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Checked before the postback test, so the category-change postback is checked too.
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            if (!IsPostBack)
            {
                Bind();
            }
        }

        /// <summary>
        /// 绑定
        /// </summary>
        private void Bind()
        {
            try
            {
                // A missing value counts as 0, meaning no category was carried in the query
                // string.
                var typeIdP = string.IsNullOrEmpty(Request.QueryString["typeIdP"]) ? 0 : Convert.ToInt32(Request.QueryString["typeIdP"]);
                var subTypeIdP = string.IsNullOrEmpty(Request.QueryString["subTypeIdP"]) ? 0 : Convert.ToInt32(Request.QueryString["subTypeIdP"]);

                List<Sys_GoodsType> typeList = db.Sys_GoodsType.Where(t => t.goodsTypeLevel == 1 && t.isDelete == (int)Configure.IsDelete.no).OrderByDescending(t => t.sort).ToList();
                ddlTypeId.DataSource = typeList;
                ddlBind(ddlTypeId, "goodsTypeName", "id", ((int)Configure.ChooseItem.全部).ToString());
                // The selection is set after the list has been bound, so the value is matched
                // against the category items just added.
                ddlTypeId.SelectedValue = typeIdP.ToString();
                ddlBind(ddlSubTypeId, "goodsTypeName", "id", ((int)Configure.ChooseItem.全部).ToString());
                ddlIsShelves.DataSource = ListTypeForEnum<Configure.IsShelves>();
                ddlBind(ddlIsShelves, "text", "value", ((int)Configure.ChooseItem.全部).ToString());

                if (typeIdP != 0)
                {
                    List<Sys_GoodsType> subTypeList = db.Sys_GoodsType.Where(t => t.pId == typeIdP && t.isDelete == (int)Configure.IsDelete.no).ToList();
                    ddlSubTypeId.DataSource = subTypeList;
                    ddlBind(ddlSubTypeId, "goodsTypeName", "id", ((int)Configure.ChooseItem.全部).ToString());
                    ddlSubTypeId.SelectedValue = subTypeIdP.ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        /// <summary>
        /// 下拉列表选择改变时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ddlTypeId_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                int typeId = Convert.ToInt32(ddlTypeId.SelectedValue);
                // Unlike the edit page, this list is bound once after the DataSource is chosen. A
                // 0 selection leaves only the option that ddlBind adds with no data.
                ddlSubTypeId.Items.Clear();
                if (typeId != 0)
                {
                    List<Sys_GoodsType> subTypeList = db.Sys_GoodsType.Where(t => t.pId == typeId && t.isDelete == (int)Configure.IsDelete.no).ToList();
                    ddlSubTypeId.DataSource = subTypeList;
                }
                ddlBind(ddlSubTypeId, "goodsTypeName", "id", ((int)Configure.ChooseItem.全部).ToString());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }
    }
}

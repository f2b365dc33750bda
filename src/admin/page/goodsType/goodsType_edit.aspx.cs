/*
 * Adds a goods category or edits one, with the parent given by pId and the record by editId in the
 * query string. The first load shows the parent's name, or "无" when there is none or it is not
 * found. When editing, it also copies the stored category into the controls. Saving checks button
 * permission and refuses a name taken by another undeleted category unless it is unchanged.
 * SetValue then sets the parent and level: 1 at the top, otherwise the parent's level plus one. A
 * successful save logs the operation and redirects to goodsType_list.aspx with the query string.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Common.API;
using Common.Define;
using Configure = Common.Define.Configure;

namespace quaveria.admin.page.goodsType
{
    /// <summary>
    /// 商品分类操作页
    /// </summary>
    public partial class goodsType_edit : BasePage
    {
        private BaseDao<Model.Sys_GoodsType> baseDao = new BaseDao<Model.Sys_GoodsType>();

        private int editId = 0;     //编辑标记
        /// <summary>
        /// Taken from the query string on every request and written into the entity on every save.
        /// An edit request without pId therefore saves the category as top level (pId 0, level 1).
        /// </summary>
        private int pId = 0;//父级Id
        private bool isCheck = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            pId = string.IsNullOrEmpty(Request.QueryString["pId"]) ? 0 : Convert.ToInt32(Request.QueryString["pId"]);
            if (!IsPostBack)
            {
                Bind();
            }
        }

        /// <summary>
        /// 页面数据初始化
        /// </summary>
        private void Bind()
        {
            try
            {
                if (pId != 0)
                {
                    var s = db.Sys_GoodsType.Where(g => g.id == pId).FirstOrDefault();
                    // An id that matches no row shows "无" instead of failing.
                    txtPName.Text = s == null ? "无" : s.goodsTypeName;
                }
                else
                {
                    txtPName.Text = "无";
                }
                
                if (editId != 0)//编辑
                {
                    var goodsType = baseDao.GetById(editId);
                    var model = db.Sys_GoodsType.Where(g => g.id == pId).FirstOrDefault();
                    BindHelper.EntityBindingToControls(goodsType, this.Page.Controls);
                    // Set again after the entity is copied into the controls, so the parent's name
                    // is what remains in the box.
                    txtPName.Text = model == null ? "无" : model.goodsTypeName;
                }
                
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        /// <summary>
        /// 保存按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                //查询是否存在名称一样的

                Model.Sys_GoodsType searchModel = new Model.Sys_GoodsType();
                searchModel.goodsTypeName = txtGoodsTypeName.Text.Trim().ToString();
                searchModel.isDelete = (int)Configure.IsDelete.no;
                // The lookup uses the trimmed name plus the undeleted flag, so deleted categories
                // do not block a name.
                Model.Sys_GoodsType goodsType = baseDao.GetEntityByQuery(searchModel);

                if (editId == 0)//新增
                {
                    //权限
                    if (isCheck && !permission.buttonIds.Contains(ButtonPermission.btnAdd.ToString()))//2.2添加
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.数据访问失败));
                        return;
                    }

                    Model.Sys_GoodsType model = null;

                    if (goodsType == null)
                    {
                        model = new Model.Sys_GoodsType();
                        SetValue(model);
                        bool b = baseDao.Insert(model);
                        if (b)
                        {
                            SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "商品分类编辑", (int)OperLogEnum.添加, model);
                            string queryString = HttpContext.Current.Request.Url.Query;
                            Response.Redirect("goodsType_list.aspx" + queryString, false);
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "添加失败！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", "商品分类名称已存在！");
                    }
                }
                else//修改
                {
                    //权限
                    if (isCheck && !permission.buttonIds.Contains(ButtonPermission.btnEdit.ToString()))//2.2添加
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.数据访问失败));
                        return;
                    }
                    //查询是否存在相同名称
                    Model.Sys_GoodsType model = baseDao.GetById(editId);

                    // For example, renaming "A" to "B" while another category is "B" is refused.
                    // Saving "A" unchanged passes even though the lookup finds this record itself.
                    if (goodsType == null || (goodsType != null && model.goodsTypeName == txtGoodsTypeName.Text.Trim()))
                    {
                        // The copy is taken before SetValue overwrites the entity, so the log can
                        // record old and new values.
                        var oldModel = BindHelper.CloneV2<Model.Sys_GoodsType, Model.Sys_GoodsType>.Trans(model);
                        SetValue(model);
                        bool b = baseDao.Update(model);
                        if (b)
                        {
                            SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "商品分类编辑", (int)OperLogEnum.修改, model, oldModel);
                            string queryString = HttpContext.Current.Request.Url.Query;
                            // Passing false avoids the ThreadAbortException that ending the
                            // response would raise inside this try block.
                            Response.Redirect("goodsType_list.aspx" + queryString, false);
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "修改失败！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", "商品分类名称已存在！");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        /// <summary>
        /// 编辑数据写入
        /// </summary>
        /// <param name="goodsType"></param>
        private void SetValue(Model.Sys_GoodsType goodsType)
        {
            BindHelper.EntityGetFromControls(goodsType, this.Page.Controls);
            goodsType.isDelete = (int)Configure.IsDelete.no;
            // The parent always comes from the query string, not from the stored record or a form
            // control.
            goodsType.pId = pId;
            if (pId != 0)
            {
                var model = db.Sys_GoodsType.Where(g => g.id == pId).FirstOrDefault();
                // A child of a level 1 category becomes level 2, and a child of that becomes level
                // 3. A pId with no matching row leaves model null, and the exception reaches the
                // save handler's catch as a save-failed alert.
                goodsType.goodsTypeLevel = model.goodsTypeLevel+1;
            }
            else {
                goodsType.goodsTypeLevel = 1;
            }
           
        }
    }
}

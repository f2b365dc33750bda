/*
 * Adds a new goods record or edits an existing one, depending on whether editId is in the query
 * string. The first load fills the category, sub-category and on-shelf dropdowns. When editing, it
 * also copies the stored entity into the form controls. Saving checks button permission and
 * rejects a name already held by another undeleted goods. SetValue then copies the controls into
 * the entity and writes a QR code image into the upload folder; ResolveInFolder keeps every file
 * path built there inside that folder. A successful save logs the operation and redirects to
 * goods_list.aspx with the current query string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Common.API;
using Common.Define;
using Configure = Common.Define.Configure;
using Model;
using QRCoder;

namespace quaveria.admin.page.goods
{
    /// <summary>
    /// 商品操作页
    /// </summary>
    public partial class goods_edit : BasePage
    {
        /// <summary>
        /// Used for the duplicate-name lookup, loading by id, insert and update; the category
        /// queries go through db instead.
        /// </summary>
        private BaseDao<Goods_Goods> baseDao = new BaseDao<Goods_Goods>();

        private int editId = 0;     //编辑标记
        private bool isCheck = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            // Read again on every request, postbacks included, because page fields do not survive
            // between requests. A value of 0 means add mode.
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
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
                // Only undeleted top-level categories (goodsTypeLevel 1) are offered, highest sort
                // value first.
                List<Sys_GoodsType> typeList = db.Sys_GoodsType.Where(t => t.goodsTypeLevel == 1 && t.isDelete == (int)Configure.IsDelete.no).OrderByDescending(t => t.sort).ToList();
                ddlTypeId.DataSource = typeList;
                ddlBind(ddlTypeId, "goodsTypeName", "id", ((int)Configure.ChooseItem.请选择).ToString());
                // At this point ddlSubTypeId has had no DataSource assigned, so it is bound with
                // just the placeholder option. It is only filled with real items when editing, or
                // when the category changes.
                ddlBind(ddlSubTypeId, "goodsTypeName", "id", ((int)Configure.ChooseItem.请选择).ToString());
                ddlIsShelves.DataSource = ListTypeForEnum<Configure.IsShelves>();
                ddlBind(ddlIsShelves, "text", "value", ((int)Configure.ChooseItem.请选择).ToString());
                if (editId != 0)//编辑
                {
                    var goods = baseDao.GetById(editId);
                    // The children of the stored category are bound before the entity is copied
                    // into the controls. This way the stored sub-category value is among the items
                    // when it is filled in.
                    List<Sys_GoodsType> subTypeList = db.Sys_GoodsType.Where(t => t.pId == goods.typeId && t.isDelete == (int)Configure.IsDelete.no).ToList();
                    ddlSubTypeId.DataSource = subTypeList;
                    ddlBind(ddlSubTypeId, "goodsTypeName", "id", ((int)Configure.ChooseItem.请选择).ToString());
                    BindHelper.EntityBindingToControls(goods, this.Page.Controls);
                    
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
                Goods_Goods searchModel = new Goods_Goods();
                searchModel.goodsName = txtGoodsName.Text.Trim().ToString();
                searchModel.isDelete = (int)Configure.IsDelete.no;
                // The lookup uses the trimmed name plus the undeleted flag, so a deleted goods
                // with the same name does not block the save.
                Goods_Goods goods_Goods = baseDao.GetEntityByQuery(searchModel);

                if (editId == 0)//新增
                {
                    //权限
                    if (isCheck && !permission.buttonIds.Contains(ButtonPermission.btnAdd.ToString()))//2.2添加
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.数据访问失败));
                        return;
                    }

                    Goods_Goods model = null;

                    if (goods_Goods == null)
                    {
                        model = new Goods_Goods();
                        SetValue(model);
                        // The insert timestamp is set only on this path and stored as formatted
                        // text. Edits leave the stored value to whatever SetValue reads from the
                        // controls.
                        model.insDateTime= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        bool b = baseDao.Insert(model);
                        // The QR code is drawn again now that the new goods has its id (before the insert it encoded id=0).
                        if (b) { SetValue(model); b = baseDao.Update(model); }
                        // Both SetValue calls write the image under the same goods-name file name,
                        // so the second image replaces the first. Here b holds the result of that
                        // second save whenever the insert succeeded.
                        if (b)
                        {
                            SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "商品编辑", (int)OperLogEnum.添加, model);
                            string queryString = HttpContext.Current.Request.Url.Query;
                            // Passing false keeps Response.Redirect from ending the response with
                            // a ThreadAbortException, which the catch below would otherwise report
                            // as a save failure.
                            Response.Redirect("goods_list.aspx" + queryString, false);
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "添加失败！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", "商品已存在！");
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
                    Goods_Goods model = baseDao.GetById(editId);

                    // The save is allowed when no undeleted goods has the new name, or when the
                    // name is unchanged. For example, renaming "A" to "B" while another goods is
                    // "B" is refused, but saving "A" as "A" passes even though the lookup finds
                    // this record itself.
                    if (goods_Goods == null || (goods_Goods != null && model.goodsName == txtGoodsName.Text.Trim()))
                    {
                        // The copy is taken before SetValue overwrites the entity, so the
                        // operation log can record the old values next to the new ones.
                        var oldModel = BindHelper.CloneV2<Goods_Goods, Goods_Goods>.Trans(model);
                        SetValue(model);
                        bool b = baseDao.Update(model);
                        if (b)
                        {
                            SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "商品编辑", (int)OperLogEnum.修改, model, oldModel);
                            string queryString = HttpContext.Current.Request.Url.Query;
                            Response.Redirect("goods_list.aspx" + queryString, false);
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "修改失败！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", "商品已存在！");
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
        /// 下拉列表选择改变时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ddlTypeId_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                int typeId = Convert.ToInt32(ddlTypeId.SelectedValue);
                // Clearing the items first stops the previous category's children from piling up
                // when the list is rebound.
                ddlSubTypeId.Items.Clear();
                ddlBind(ddlSubTypeId, "goodsTypeName", "id", ((int)Configure.ChooseItem.请选择).ToString());
                // A value of 0 leaves only the placeholder option. Any other value rebinds the
                // list with that category's undeleted children.
                if (typeId != 0)
                {
                    List<Sys_GoodsType> subTypeList = db.Sys_GoodsType.Where(t => t.pId == typeId && t.isDelete == (int)Configure.IsDelete.no).ToList();
                    ddlSubTypeId.DataSource = subTypeList;
                    ddlBind(ddlSubTypeId, "goodsTypeName", "id", ((int)Configure.ChooseItem.请选择).ToString());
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
        /// <param name="goods"></param>
        private void SetValue(Goods_Goods goods)
        {
            // Control values overwrite the entity first, and the undeleted flag is forced
            // afterwards, so a form value cannot set it.
            BindHelper.EntityGetFromControls(goods, this.Page.Controls);
            goods.isDelete = (int)Configure.IsDelete.no;
            

            #region 生成二维码
            // The link embeds goods.id, so the image depends on whether the entity has been saved
            // yet.
            var Way = "http://mall.example/h5/index.html#/pages/product/goodsDetail?id=" + goods.id;
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(Way, QRCodeGenerator.ECCLevel.Q);
            QRCode qrCode = new QRCode(qrCodeData);


            // Split always returns at least one element, so the first '|' segment is used. An
            // empty banner gives "", and the code is drawn without an icon.
            string image = goods.goodsBanner.Split('|').Count() > 0 ? goods.goodsBanner.Split('|')[0] : "";
            // The banner file is looked up inside upload/goods. A missing file makes the Bitmap
            // constructor throw, which the save handler's catch turns into the save-failed alert.
            Bitmap icon = image == "" ? null : new Bitmap(ResolveInFolder(Server.MapPath("~/upload/goods/"), image));

            int size = 5;       // 二维码大小，一般为： 4 - 7
            Color fgcolor = Color.Black; // 前景色
            Color bgcolor = Color.White; // 背景色
            Boolean setQuietZone = false;   // 是否设置二维码边框。
            int iconsizepercent = 30;    // icon图标占二维码的大小百分比
            int iconborderwidth = 6; // icon边框的宽度，单位：px
            // With the quiet zone off, the image has no white margin. The icon covers 30 percent
            // of the code and has a 6 px border, and each module is 5 px.
            Bitmap bitmap = qrCode.GetGraphic(size, fgcolor, bgcolor, icon, iconsizepercent, iconborderwidth, setQuietZone);
            //保存路径
            string filePath = "~/upload/goods/";
            // The image is named after the goods name, so saving a goods overwrites its earlier
            // image. A name that would resolve outside the folder makes ResolveInFolder throw.
            filePath = ResolveInFolder(Server.MapPath(filePath), goods.goodsName + ".jpg");
            bitmap.Save(filePath);
            // Disposing releases the GDI+ handles. Disposing the icon also releases the lock that
            // new Bitmap(path) keeps on the banner file.
            bitmap.Dispose();
            if (icon != null) icon.Dispose();

            #endregion

            // Only the file name is stored; it is relative to the upload/goods folder.
            goods.qrCode = goods.goodsName + ".jpg";
        }

        /// <summary>
        /// 取得目录下文件的完整路径，路径须位于该目录内
        /// </summary>
        private static string ResolveInFolder(string folder, string fileName)
        {
            // GetFullPath resolves ".." segments, so the check below compares real locations
            // rather than raw text.
            string root = Path.GetFullPath(folder);
            // The trailing separator keeps a sibling folder that shares the prefix, such as
            // "goods2" next to "goods", from passing the StartsWith test.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(root, fileName));
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("文件名无效", "fileName");
            }
            return fullPath;
        }
    }
}

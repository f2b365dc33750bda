/*
 * Prepares the service list page. After the role check, the first request fills the service-type
 * and shelf-status dropdowns, and any failure is logged and shown as an alert rather than thrown.
 */
using quaveria.Models;
using Common;
using Common.Define;
using Configure = Common.Define.Configure;
using Model;
using System;
using System.Linq;
using System.Web;

namespace quaveria.admin.page.service
{
    public partial class service_list : BasePage
    {
        public bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            //检查权限，10的权限是查看
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            if (!IsPostBack)
            {
                //绑定页面数据
                Bind();
            }
        }

        private void Bind()
        {
            try
            {
                // Same query as the edit page: non-deleted service types ordered by sort,
                // descending.
                var serviceTypeList = db.Sys_ServiceType.Where(t => t.isDelete == (int)IsDelete.N).OrderByDescending(t => t.sort).ToList();
                ddlServiceTypeId.DataSource = serviceTypeList;
                ddlBind(ddlServiceTypeId, "serviceTypeName", "id", Configure.ChooseItem.All.ToString());
                ddlIsShelves.DataSource = ListTypeForEnum<Configure.IsShelves>();
                // Both dropdowns here pass ChooseItem.All, while the edit page passes
                // ChooseItem.Choose for shelf status.
                ddlBind(ddlIsShelves, "text", "value", Configure.ChooseItem.All.ToString());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}

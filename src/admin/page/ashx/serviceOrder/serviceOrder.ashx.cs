/*
 * Serves the admin AJAX requests for service orders, choosing an action from the "act" request
 * value. getList builds a filtered, parameterised and row-number-paged query joined to Sys_Shop. A
 * store-role account only sees orders of the shop whose shopName equals its adminName. daodian,
 * cancel and jieshu move one order to Already_Reached, Appointment_Cancelled or Ended and stamp
 * the matching time as a formatted string. Each of these three needs the OperatorType button
 * permission and IsShopOrder to pass, and replies with a ResultData of statusCode and info.
 */
using Common.API;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Common;
using Newtonsoft.Json;
using Model;
using Common.Define;
using System.Linq.Expressions;
using Model.Common;

namespace quaveria.admin.page.ashx.serviceOrder
{
    /// <summary>
    /// serviceOrder 的摘要说明
    /// </summary>
    public class serviceOrder : BaseHandle
    {
        public override void AjaxProcess(System.Web.HttpContext context)
        {
            BaseDao<Model.Sys_ServiceOrder> serviceOrderDao = new BaseDao<Model.Sys_ServiceOrder>();
            BaseDao<Model.Goods_Goods> goodsDao = new BaseDao<Model.Goods_Goods>();
            context.Response.ContentType = "text/plain";

            string act = context.Request.Params["act"];
            // Runs for every act before any branch, with the order list page path and isCheck.
            CheckRole("/admin/page/serviceOrder/serviceOrder_list.aspx", isCheck);
            #region 列表
            if (act == "getList")
            {
                try
                {
                    // A missing paging value converts to 0, and a non-numeric one throws and is
                    // answered with Error_Server.
                    Int32 pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    Int32 pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string orderNO = context.Request.Params["OrderNO"];
                    string name = context.Request.Params["name"];
                    // An empty shopId or orderState becomes 0, which means "no filter" below.
                    Int32 shopId = string.IsNullOrEmpty(context.Request.Params["shopId"]) ? 0 : Convert.ToInt32(context.Request.Params["shopId"]);
                    Int32 orderState = string.IsNullOrEmpty(context.Request.Params["orderState"]) ? 0 : Convert.ToInt32(context.Request.Params["orderState"]);
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];
                    string where = " where 1=1 ";
                    List<SqlParameter> parms = new List<SqlParameter>();
                    // Store-role users are limited to their own shop whatever shopId they send.
                    // With no matching shop, "1=0" yields an empty page and a total of 0.
                    if (sessionModel.roleId == (int)RoleEnum.Type.门店)//店长
                    {
                        var shop = db.Sys_Shop.FirstOrDefault(s => s.shopName == sessionModel.adminName);
                        if (shop != null)
                        {
                            where += " and o.shopId = " + shop.id;
                        }
                        else
                            where += " and 1=0";//无对应门店：不显示任何订单
                    }
                    else if (shopId != 0)
                        where += " and o.shopId = '" + shopId + "'";

                    // A missing OrderNO is null rather than "", so the filter is still added with
                    // the pattern "%%", which matches any non-null order number.
                    if (orderNO != "")
                    {
                        where += " and o.orderNO like @orderNO";
                        // The search text is bound as a parameter and wrapped in % for a contains
                        // match.
                        parms.Add(new SqlParameter("@orderNO", "%" + orderNO + "%"));
                    }
                    if (name != "")
                    {
                        where += " and o.name like @name";
                        parms.Add(new SqlParameter("@name", "%" + name + "%"));
                    }
                    if (orderState != 0)
                        where += " and o.orderState ='" + orderState + "'";
                    // A missing start is null, not "", so the condition is still added, with an
                    // empty string as its value.
                    if (start != "")
                    {
                        where += " and o.insDateTime >= @start";
                        parms.Add(new SqlParameter("@start", start ?? ""));
                    }
                    if (!string.IsNullOrEmpty(end))
                    {
                        where += " and o.insDateTime <= @end";
                        // " 23:59:59" is appended so a date-only end value includes the whole of
                        // that day.
                        parms.Add(new SqlParameter("@end", end + " 23:59:59"));
                    }

                    string strSql = "";
                    // Same paging as the item list: pageNumber 2 and pageSize 20 keeps TOP 20 rows
                    // with rownumber > 20, the newest Id first.
                    strSql = "SELECT TOP " + pageSize + " * FROM ";
                    strSql += "(SELECT ROW_NUMBER() OVER ( ORDER BY o.Id desc ) AS rownumber,o.*,s.shopName FROM Sys_ServiceOrder o";
                    strSql += " inner join Sys_Shop s on s.id=o.shopId " + where;
                    strSql += ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";
                    var list = db.Database.SqlQuery<OrderResult>(strSql, parms.ToArray()).ToList();
                    string countStr = @"SELECT COUNT(*) FROM  Sys_ServiceOrder o inner join Sys_Shop s on s.id=o.shopId " + where;
                    // The parameters are cloned because a SqlParameter cannot belong to two
                    // commands' collections; reusing the objects from the page query would throw.
                    var count = db.Database.SqlQuery<int>(countStr, parms.Select(p => ((ICloneable)p).Clone()).ToArray()).FirstOrDefault();
                    var result = JsonConvert.SerializeObject(list);
                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + result + "}");
                    #region 记录操作日志
                    // The page name comes from the referrer's last path segment without its query
                    // string.
                    SetLog.SetOperLog<Model.Sys_OperLog>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务订单列表", OperTypeEnum.列表, null, null, null);
                    #endregion
                }
                catch (Exception e)
                {
                    LogHelper.ErrorLog(this.GetType(), e);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.Error_Server, info = StatusCodeEnum.Error_Server.GetEnumText() }));
                }
            }
            #endregion
            if (act == "daodian")
            {
                Model.ResultData resultData = new Model.ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    // The permission is the OperatorType numeric value as a string, and store-role
                    // users must also own the order through IsShopOrder.
                    if ((!isCheck || permission.buttonIds.Contains(((int)Common.Define.Configure.OperatorType.到店).ToString())) && IsShopOrder(context))
                    {
                        // The order is moved to Already_Reached whatever its current state. An
                        // unknown id leaves servOrder null, which throws and is reported as
                        // Error_Server.
                        var daodian = new { id = Convert.ToInt32(context.Request.Form["id"]) };
                        var servOrder = db.Sys_ServiceOrder.FirstOrDefault(o => o.id == daodian.id);
                        servOrder.orderState = (int)Common.Define.Configure.OrderState.Already_Reached;
                        // The arrival time is stored as a "yyyy-MM-dd HH:mm:ss" string in server
                        // local time.
                        servOrder.shopDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        serviceOrderDao.Update(servOrder);
                        #region 记录操作日志
                        SetLog.SetOperLog<Model.Sys_ServiceOrder>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务订单列表", (int)Common.Define.Configure.OperatorType.到店, null, null, null);
                        #endregion
                    }
                    else
                    {
                        //无权限
                        statusCode = (int)StatusCodeEnum.Error_NoPermission;
                        info = StatusCodeEnum.Error_NoPermission.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    statusCode = (int)StatusCodeEnum.Error_Server;
                    info = StatusCodeEnum.Error_Server.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), e);
                }
                finally
                {
                    resultData.statusCode = statusCode;
                    resultData.info = info;
                }
                //返回json数据
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            if (act == "cancel")
            {
                Model.ResultData resultData = new Model.ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    if ((!isCheck || permission.buttonIds.Contains(((int)Common.Define.Configure.OperatorType.取消).ToString())) && IsShopOrder(context))
                    {
                        var cancel = new
                        {
                            id = Convert.ToInt32(context.Request.Form["id"]),
                            orderState = (int)Common.Define.Configure.OrderState.Stay_Appointment
                        };
                        // Only orders still in Stay_Appointment match. For any other state or an
                        // unknown id nothing changes, and the reply is still OK.
                        var servOrder = db.Sys_ServiceOrder.FirstOrDefault(o => o.id == cancel.id && o.orderState == cancel.orderState);
                        if (servOrder != null)
                        {
                            servOrder.orderState = (int)Common.Define.Configure.OrderState.Appointment_Cancelled;
                            servOrder.cancelDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            serviceOrderDao.Update(servOrder);
                            #region 记录操作日志
                            SetLog.SetOperLog<Model.Sys_ServiceOrder>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务订单列表", (int)Common.Define.Configure.OperatorType.取消, null, null, null);
                            #endregion
                        }

                    }
                    else
                    {
                        //无权限
                        statusCode = (int)StatusCodeEnum.Error_NoPermission;
                        info = StatusCodeEnum.Error_NoPermission.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    statusCode = (int)StatusCodeEnum.Error_Server;
                    info = StatusCodeEnum.Error_Server.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), e);
                }
                finally
                {
                    resultData.statusCode = statusCode;
                    resultData.info = info;
                }
                //返回json数据
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            if (act == "jieshu")
            {
                Model.ResultData resultData = new Model.ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    if ((!isCheck || permission.buttonIds.Contains(((int)Common.Define.Configure.OperatorType.结束).ToString())) && IsShopOrder(context))
                    {
                        var jieshu = new { id = Convert.ToInt32(context.Request.Form["id"]) };
                        // As with daodian, there is no state check, and an unknown id ends in
                        // Error_Server.
                        var servOrder = db.Sys_ServiceOrder.FirstOrDefault(o => o.id == jieshu.id);
                        servOrder.orderState = (int)Common.Define.Configure.OrderState.Ended;
                        servOrder.jieshuDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        serviceOrderDao.Update(servOrder);
                        #region 记录操作日志
                        SetLog.SetOperLog<Model.Sys_ServiceOrder>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务订单列表", (int)Common.Define.Configure.OperatorType.结束, null, null, null);
                        #endregion
                    }
                    else
                    {
                        //无权限
                        statusCode = (int)StatusCodeEnum.Error_NoPermission;
                        info = StatusCodeEnum.Error_NoPermission.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    statusCode = (int)StatusCodeEnum.Error_Server;
                    info = StatusCodeEnum.Error_Server.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), e);
                }
                finally
                {
                    resultData.statusCode = statusCode;
                    resultData.info = info;
                }
                //返回json数据
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When true, CheckRole receives true and the state-changing acts need their OperatorType
        /// button permission; IsShopOrder is applied either way.
        /// </summary>
        private bool isCheck = true;

        /// <summary>
        /// 店长（角色2）只能处理本门店（门店名与管理员名相同）的订单
        /// </summary>
        private bool IsShopOrder(System.Web.HttpContext context)
        {
            // Non-store roles always pass; the shop check applies only to the store role.
            if (sessionModel.roleId != (int)RoleEnum.Type.门店)
                return true;
            // Reads the same form id that the calling act uses.
            int id = Convert.ToInt32(context.Request.Form["id"]);
            var shop = db.Sys_Shop.FirstOrDefault(s => s.shopName == sessionModel.adminName);
            // False when no shop has the admin's name or the order belongs to another shop; the
            // caller then replies Error_NoPermission.
            return shop != null && db.Sys_ServiceOrder.Any(o => o.id == id && o.shopId == shop.id);
        }

        #region 定义类和服务方法
        /// <summary>
        /// 服务订单列表结果集
        /// </summary>
        public class OrderResult : Model.Sys_ServiceOrder
        {
            /// <summary>
            /// Filled from the shopName column that getList joins in from Sys_Shop.
            /// </summary>
            private string _shopName;
            public string shopName
            {
                get { return this._shopName; }
                set { this._shopName = value; }
            }
            public string orderStateName
            {
                get
                {
                    string orderStateName = string.Empty;
                    // Gives the OrderState member name for the stored number, so the Ended value
                    // gives "Ended". It is null for a null state or a number with no member.
                    orderStateName = this.orderState == null ? null : Enum.GetName(typeof(Common.Define.Configure.OrderState), this.orderState);
                    return orderStateName;
                }
                // The empty setter lets mapping and deserialization assign the property without
                // effect, since the value is always derived from orderState.
                set { }
            }


        }
        #endregion
    }
}

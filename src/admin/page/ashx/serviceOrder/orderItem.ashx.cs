/*
 * Serves the admin AJAX requests for the items of one service order, choosing an action from the
 * "act" request value. getList returns a page of items joined with their service name and picture
 * as {"total","rows"} JSON. del and edit change an item only while its parent order is in
 * Stay_Appointment, then recompute the order's totalPrice as sum(servicePrice*num) and save it in
 * the same TransactionScope as the item write. del and edit reply with a ResultData of statusCode
 * and info, and any exception is logged and reported as Error_Server.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using Model.Common;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Transactions;
using System.Web;
using System.Web.SessionState;

namespace quaveria.admin.page.ashx.serviceOrder
{
    /// <summary>
    /// orderItem 的摘要说明
    /// </summary>
    public class orderItem : BaseHandle
    {
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Model.Sys_ServiceOrder> serviceOrderDao = new BaseDao<Model.Sys_ServiceOrder>();
            BaseDao<Model.Sys_ServiceOrderItem> orderItemDao = new BaseDao<Model.Sys_ServiceOrderItem>();
            context.Response.ContentType = "text/plain";

            string act = context.Request.Params["act"];
            // Runs for every act before any branch, with this handler's list page path and the
            // isCheck flag.
            CheckRole("/admin/page/serviceOrder/orderItem_list.aspx", isCheck);
            #region 
            // The act branches are separate ifs on exact strings, so an unknown or missing act
            // writes no response body.
            if (act == "getList")
            {
                try
                {
                    // A missing pageNumber or pageSize converts to 0, but a non-numeric value
                    // throws and the catch block answers with Error_Server.
                    Int32 pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    Int32 pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    // An empty or missing orderId becomes 0, so the query filters on
                    // serviceOrderId = 0.
                    Int32 orderId = string.IsNullOrEmpty(context.Request.Params["orderId"]) ? 0 : Convert.ToInt32(context.Request.Params["orderId"]);
                    string strSql = "";
                    // Row-number paging: for pageNumber 3 and pageSize 10 the inner query numbers
                    // the rows by descending Id and the outer query keeps TOP 10 with rownumber >
                    // 20, which gives rows 21 to 30.
                    strSql = "SELECT TOP " + pageSize + " * FROM ";
                    strSql += "(SELECT ROW_NUMBER() OVER ( ORDER BY o.Id desc ) AS rownumber,o.*,s.serviceName,s.servicePic";
                    strSql += " FROM Sys_ServiceOrderItem o";
                    strSql += " inner join Sys_Service s on s.id = o.serviceId ";
                    strSql += " where serviceOrderId = " + orderId;
                    strSql += ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";

                    // OrderItemResult receives the extra serviceName and servicePic columns, which
                    // are matched by name.
                    var list = db.Database.SqlQuery<OrderItemResult>(strSql).ToList();
                    // The count uses the same join and filter as the page query, so "total" counts
                    // every row that paging can reach.
                    string countStr = @"SELECT COUNT(*) FROM  Sys_ServiceOrderItem o inner join Sys_Service s on s.id = o.serviceId where serviceOrderId= " + orderId;

                    var count = db.Database.SqlQuery<int>(countStr).FirstOrDefault();
                    var result = JsonConvert.SerializeObject(list);
                    // The JSON is built by hand around the serialized list, in the total/rows
                    // shape used by the list page.
                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + result + "}");
                    //记录操作日志
                    SetLog.SetOperLog<Model.Sys_OperLog>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "订单项列表", OperTypeEnum.列表, null, null, null);

                }
                catch (Exception e)
                {
                    LogHelper.ErrorLog(this.GetType(), e);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.Error_Server, info = StatusCodeEnum.Error_Server.GetEnumText() }));
                }


            }
            #endregion
            #region 删除
            if (act == "del")
            {
                Model.ResultData resultData = new Model.ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    // When isCheck is false the button check is skipped; otherwise buttonIds must
                    // contain the enum member name that ToString gives for OperTypeEnum.删除.
                    if (!isCheck || permission.buttonIds.Contains(OperTypeEnum.删除.ToString()))
                    {
                        // A missing id converts to 0; if GetById then returns null, reading
                        // serviceOrderId throws and the reply is Error_Server.
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        var entity = orderItemDao.GetById(id);
                        var oldOrderItem = BindHelper.CloneV2<Model.Sys_ServiceOrderItem, Model.Sys_ServiceOrderItem>.Trans(entity);//克隆数据
                        //判断服务单状态 只有 待服务的单子才允许删除订单项
                        int orderId = Convert.ToInt32(entity.serviceOrderId);
                        var order = serviceOrderDao.GetById(orderId);
                        // Items can only be deleted from orders in Stay_Appointment; any other
                        // state returns OrderStateNoDelete and changes nothing.
                        if (order.orderState == (int)Common.Define.Configure.OrderState.Stay_Appointment)
                        {
                            bool flag = true;
                            // Complete is called only when both the delete and the order update
                            // succeed; otherwise disposing the scope rolls both back.
                            using (var ts = new TransactionScope())
                            {
                                flag &= orderItemDao.Delete(entity);//删除订单项
                                // The sum is read after the delete. With items 2×50 and 1×30,
                                // deleting the 30 item gives 100. When no items remain, SUM
                                // returns NULL and the ?? 0 sets the total to 0.
                                string orderItemStr = "select sum(servicePrice*num) as totalPrice from Sys_ServiceOrderItem where serviceOrderId=" + entity.serviceOrderId + "";
                                var totalPrice = db.Database.SqlQuery<decimal?>(orderItemStr).FirstOrDefault() ?? 0;
                                order.totalPrice = totalPrice;//服务订单 总金额
                                flag &= serviceOrderDao.Update(order); //更新服务订单总金额
                                if (flag)
                                    ts.Complete();
                                else
                                {
                                    statusCode = (int)StatusCodeEnum.Error_Update;
                                    info = StatusCodeEnum.Error_Update.GetEnumText();
                                }
                            }
                            // Runs after the scope is disposed and only when both writes reported
                            // success.
                            if (flag) //记录操作日志
                                SetLog.SetOperLog<Model.Sys_ServiceOrderItem>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "订单项列表", OperTypeEnum.删除, entity, null, null);
                        }
                        else
                        {
                            statusCode = (int)StatusCodeEnum.OrderStateNoDelete;
                            info = "已到店订单项不可删除";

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
                    // The finally block copies the outcome into resultData, so the JSON below is
                    // written on success, on refusal and after an exception.
                    resultData.statusCode = statusCode;
                    resultData.info = info;
                }
                //返回json数据
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            #endregion
            #region 编辑
            if (act == "edit")
            {
                Model.ResultData resultData = new Model.ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    // Edit checks for ButtonPermission.btnEdit, unlike delete, which checks the
                    // enum name.
                    if (!isCheck || permission.buttonIds.Contains(ButtonPermission.btnEdit))
                    {
                        // A missing id makes Trim throw, and the reply is Error_Server.
                        int id = Convert.ToInt32(context.Request.Form["id"].Trim());
                        var entity = orderItemDao.GetById(id);
                        int orderId = Convert.ToInt32(entity.serviceOrderId);
                        var order = serviceOrderDao.GetById(orderId);//服务订单
                        var oldOrderItem = BindHelper.CloneV2<Model.Sys_ServiceOrderItem, Model.Sys_ServiceOrderItem>.Trans(entity);//克隆数据
                        var orderOld = BindHelper.CloneV2<Model.Sys_ServiceOrder, Model.Sys_ServiceOrder>.Trans(order);//克隆数据
                        // Every property of the item type is visited, but only the names listed in
                        // propertys are read from the form and saved.
                        Type t = typeof(Model.Sys_ServiceOrderItem);
                        System.Reflection.PropertyInfo[] propertyInfos = t.GetProperties();
                        foreach (System.Reflection.PropertyInfo propertyInfo in propertyInfos)
                        {
                            string name = propertyInfo.Name;
                            var value = context.Request.Form[name];
                            string[] propertys = { "num", "servicePrice" };
                            // The state is checked on each loop pass, so for a
                            // non-Stay_Appointment order every pass sets OrderStateNoUpdate and
                            // nothing is written.
                            if (order.orderState == (int)Common.Define.Configure.OrderState.Stay_Appointment)//只有 待服务的单子才允许编辑订单项
                            {
                                if (propertys.Contains(name))
                                {
                                    // Each of the two editable fields gets its own transaction, so
                                    // num and servicePrice commit separately. A failure on the
                                    // second field leaves the first committed and sets
                                    // Error_Update.
                                    bool flag = true;
                                    using (var ts = new TransactionScope())
                                    {
                                        // An empty or absent form value leaves the property
                                        // unchanged, but the item update and total recompute below
                                        // still run.
                                        if (value != null && value.ToString() != "")
                                        {
                                            // The conversion follows the property type: int or
                                            // int? through ToInt32, decimal or decimal? through
                                            // ToDecimal, and anything else gets the raw string.
                                            if (propertyInfo.PropertyType == typeof(int) || propertyInfo.PropertyType == typeof(int?))
                                            {
                                                propertyInfo.SetValue(entity, Convert.ToInt32(value));
                                            }
                                            else if (propertyInfo.PropertyType == typeof(decimal) || propertyInfo.PropertyType == typeof(decimal?))
                                            {
                                                propertyInfo.SetValue(entity, Convert.ToDecimal(value));
                                            }
                                            else
                                                propertyInfo.SetValue(entity, value);

                                        }
                                        flag = orderItemDao.Update(entity);
                                        // The edited item belongs to this order, so the sum covers
                                        // at least that row. For example, num 3 at price 20 plus
                                        // another item 1×50 gives a totalPrice of 110.
                                        string strSql = "select sum(servicePrice*num) as totalPrice from Sys_ServiceOrderItem where serviceOrderId=" + entity.serviceOrderId + "";
                                        var totalPrice = db.Database.SqlQuery<decimal>(strSql).FirstOrDefault();
                                        order.totalPrice = totalPrice;//服务订单 总金额
                                        flag &= serviceOrderDao.Update(order); //更新服务订单总金额

                                        if (flag)
                                            ts.Complete();
                                        else
                                        {
                                            statusCode = (int)StatusCodeEnum.Error_Update;
                                            info = StatusCodeEnum.Error_Update.GetEnumText();
                                        }

                                    }
                                    // The log receives the updated entity and the clone taken
                                    // before the changes, as new and old values.
                                    if (flag)//记录操作日志
                                        SetLog.SetOperLog<Model.Sys_ServiceOrderItem>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "订单详情列表页面", OperTypeEnum.编辑, entity, oldOrderItem, null);

                                }
                            }
                            else
                            {
                                statusCode = (int)StatusCodeEnum.OrderStateNoUpdate;
                                info = "已到店订单项不可编辑";
                            }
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
                    // The outcome is copied here so the reply below always carries the final
                    // status.
                    resultData.statusCode = statusCode;
                    resultData.info = info;
                }
                //返回json数据
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            #endregion
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When true, CheckRole receives true and the del and edit branches require button
        /// permission; when false, those button checks are skipped.
        /// </summary>
        private bool isCheck = true;

        #region 定义类和服务方法
        /// <summary>
        /// 订单项列表结果集
        /// </summary>
        public class OrderItemResult : Model.Sys_ServiceOrderItem
        {
            /// <summary>
            /// These hold the service name and picture joined in by getList; SqlQuery fills them by
            /// matching the property names to the query's column names.
            /// </summary>
            private string _serviceName;
            private string _servicePic;
            public string serviceName
            {
                get
                {
                    return this._serviceName;
                }
                set
                {
                    this._serviceName = value;
                }
            }
            public string servicePic
            {
                get
                {
                    return this._servicePic;
                }
                set
                {
                    this._servicePic = value;
                }
            }

        }
        /// <summary>
        /// 订单项更新之后 修改服务订单
        /// </summary>
        public class EditOrderItemResult
        {
            private decimal _installFeeTotalPrice;
            private decimal _dUpFeeTotalPrice;
            private decimal _lUpFeeTotalPrice;
            private decimal _goodsTotalPrice;
            private decimal _postageTotalPrice;
            /// <summary>
            /// 安装费 总价
            /// </summary>
            public decimal installFeeTotalPrice
            {
                get
                {
                    return this._installFeeTotalPrice;
                }
                set
                {
                    this._installFeeTotalPrice = value;
                }
            }
            /// <summary>
            /// D向费 总价
            /// </summary>
            public decimal dUpFeeTotalPrice
            {
                get
                {
                    return this._dUpFeeTotalPrice;
                }
                set
                {
                    this._dUpFeeTotalPrice = value;
                }
            }
            /// <summary>
            /// L向费 总价
            /// </summary>
            public decimal lUpFeeTotalPrice
            {
                get
                {
                    return this._lUpFeeTotalPrice;
                }
                set
                {
                    this._lUpFeeTotalPrice = value;
                }
            }
            /// <summary>
            /// 商品原价（活动价）总价
            /// </summary>
            public decimal goodsTotalPrice
            {
                get
                {
                    return this._goodsTotalPrice;
                }
                set
                {
                    this._goodsTotalPrice = value;
                }
            }
            /// <summary>
            /// 快递费 总价
            /// </summary>
            public decimal postageTotalPrice
            {
                get
                {
                    return this._postageTotalPrice;
                }
                set
                {
                    this._postageTotalPrice = value;
                }
            }

        }
        #endregion
    }
}

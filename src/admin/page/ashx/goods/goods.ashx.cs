/*
 * Handles the AJAX actions of the admin goods list, chosen by the act parameter. "getList" returns
 * a filtered, sorted page of goods whose isDelete is 2, with their category names. "del" and
 * "delRange" mark one or several goods as deleted without removing their rows, and "edit" binds
 * posted form fields onto an existing goods row after a name-uniqueness check. Each write action
 * first requires that permission lists the matching button. Each one reports through a ResultData
 * whose status starts as OK and is replaced on refusal, a duplicate name, or any exception.
 * Successful actions write an operation log entry, with before and after copies for edits and the
 * affected rows for bulk deletes.
 */
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Text.RegularExpressions;
using Common;
using System.Reflection;

namespace quaveria.admin.page.ashx.goods
{
    public class goods : BaseHandle  
    {
        bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            var dao = new BaseDao<Goods_Goods>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole("/admin/page/goods/goods_list.aspx", isCheck);
            if (act == "getList")
            {
                try
                {
                    int currentPage = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    // A missing or empty typeId, subTypeId or isShelves becomes 0, and 0 adds no
                    // filter for that field.
                    int typeId = string.IsNullOrEmpty(context.Request.Params["typeId"]) ? 0 : Convert.ToInt32(context.Request.Params["typeId"]);
                    int subTypeId = string.IsNullOrEmpty(context.Request.Params["subTypeId"]) ? 0 : Convert.ToInt32(context.Request.Params["subTypeId"]);
                    // A missing goodsName counts as empty, so no name filter is applied.
                    string goodsName = (context.Request.Params["goodsName"] ?? "").Trim();
                    int isShelves = string.IsNullOrEmpty(context.Request.Params["isShelves"]) ? 0 : Convert.ToInt32(context.Request.Params["isShelves"]);
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    // Only a plain or dotted identifier is kept as the sort column, because it is
                    // concatenated into ORDER BY. Otherwise the default g.Id desc applies.
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                    {
                        sortName = "";
                    }
                    // A rejected direction becomes empty, which leaves a valid sortName ordered
                    // ascending by SQL Server's default.
                    if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, @"^(?i)(asc|desc)$"))
                    {
                        sortOrder = "";
                    }
                    string search = " g.isDelete = 2 ";
                    var args = new List<object>();
                    // These three filters are ints and go into the text as numbers. Only the name
                    // uses a placeholder, numbered by args.Count so {0} matches the first
                    // argument.
                    if (typeId != 0)
                    {
                        search += " and g.typeId =" + typeId;
                    }
                    if (subTypeId != 0)
                    {
                        search += " and g.subTypeId =" + subTypeId;
                    }
                    if (goodsName != "")
                    {
                        search += " and g.goodsName like {" + args.Count + "}";
                        args.Add("%" + goodsName + "%");
                    }
                    if (isShelves != 0)
                    {
                        search += " and g.isShelves =" + isShelves;
                    }



                    // The page is cut the same way as elsewhere: page 2 with size 20 keeps
                    // rownumbers 21 to 40.
                    string sql = "SELECT TOP " + pageSize 
                        + " * FROM (SELECT ROW_NUMBER() OVER (ORDER BY " + (string.IsNullOrEmpty(sortName) ? "g.Id" : sortName) + " " 
                               + (string.IsNullOrEmpty(sortName) ? "desc" : sortOrder) + ") AS rownumber,g.*,";

                    // The subquery aliases typeName and subTypeName match goodsResult properties,
                    // so each row carries its category and subcategory names.
                    sql += " (select goodsTypeName from Sys_GoodsType t where t.id = g.typeId) as typeName,";

                    sql += " (select goodsTypeName from Sys_GoodsType st where st.id = g.subTypeId) as subTypeName ";
                    sql += " FROM [Goods_Goods] g where " + search;
                    sql += ") A where rownumber > " + pageSize * (currentPage - 1) + " order by rownumber";
                    var list = db.Database.SqlQuery<goodsResult>(sql, args.ToArray()).ToList();
                    // The count shares the filter clause and arguments but not the paging, so
                    // total covers every matching goods row.
                    string sqlCount = "SELECT COUNT(*) FROM  Goods_Goods g where " + search;
                    int totalCount = db.Database.SqlQuery<int>(sqlCount, args.ToArray()).FirstOrDefault();
                    string jsonStr = JsonConvert.SerializeObject(list);
                    context.Response.Write("{\"total\":" + totalCount + ",\"rows\":" + jsonStr + "}");
                    SetLog.SetOperLog<Goods_Goods>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "商品列表", OperTypeEnum.列表);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);                  
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                }
            }

            if (act == "del")
            {
                var data = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    // The check applies only while isCheck is true. A null permission counts as
                    // lacking the delete button, and the action returns NoAuthority.
                    if (isCheck && (permission==null || !permission.buttonIds.Contains(ButtonEnum.删除.ToString())))
                    {
                        statusCode = (int)StatusCodeEnum.NoAuthority;
                        info = StatusCodeEnum.NoAuthority.GetEnumText();
                    }
                    else
                    {
                        // A non-numeric id, or an id with no row, throws inside the try and is
                        // reported as DBFail.
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        var model = dao.GetById(id);
                        // The row is kept and only its isDelete flag changes. The logged model
                        // therefore shows the row as it is after the change.
                        model.isDelete = (int)IsDelete.Y;
                        dao.Update(model);
                        SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "商品列表", OperTypeEnum.删除, model);
                    }
                }
                catch (Exception ex)
                {
                    statusCode = (int)StatusCodeEnum.DBFail;
                    info = StatusCodeEnum.DBFail.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);                   
                }
                finally
                {
                    // The finally copies whatever status the branches set into data. The response
                    // is then written once after the whole try.
                    data.statusCode = statusCode;
                    data.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(data));
            }

            if (act == "delRange")
            {
                var data = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    if (isCheck && (permission == null || !permission.buttonIds.Contains(ButtonEnum.删除.ToString())))
                    {

                        statusCode = (int)StatusCodeEnum.NoAuthority;
                        info = StatusCodeEnum.NoAuthority.GetEnumText();
                    }
                    else
                    {
                        // A missing data field is null and passes the empty check. Split then
                        // throws, and the request is reported as DBFail. An empty string changes
                        // nothing and returns OK.
                        var idArray = context.Request.Form["data"];
                        if (idArray != "")
                        {
                            // Each id is parsed to an int and joined again, so the IN list holds
                            // only integers. For example, "3, 5,8" becomes "3,5,8", and "3,x"
                            // throws and yields DBFail.
                            idArray = string.Join(",", idArray.Split(',').Select(x => Convert.ToInt32(x.Trim())));
                            // The rows are read before the update, so the log records their state
                            // before deletion.
                            var list = db.Database.SqlQuery<Goods_Goods>("select * from Goods_Goods where id in (" + idArray + ")").ToList();
                            string sql = "update Goods_Goods set isDelete = 1 where id in (" + idArray + ")";
                            db.Database.ExecuteSqlCommand(sql);
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "商品列表", OperTypeEnum.批量删除, null, null, list);
                        }
                    }
                }
                catch (Exception ex)
                {
                    statusCode = (int)StatusCodeEnum.DBFail;
                    info = StatusCodeEnum.DBFail.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);                   
                }
                finally
                {
                    data.statusCode = statusCode;
                    data.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(data));
            }
            if (act == "edit")
            {
                var data = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    // The edit button must be in permission while isCheck is true. Otherwise
                    // nothing is read or written.
                    if (isCheck && (permission==null || !permission.buttonIds.Contains(ButtonEnum.修改.ToString())))
                    {
                        statusCode = (int)StatusCodeEnum.NoAuthority;
                        info = StatusCodeEnum.NoAuthority.GetEnumText();
                    }
                    else
                    {
                        // A missing goodsName makes Trim throw, which is reported as DBFail.
                        var p = new
                        {
                            id = Convert.ToInt32(context.Request.Form["id"]),
                            goodsName = context.Request.Form["goodsName"].Trim()
                        };

                        var model = dao.GetById(p.id);
                        // The copy is taken before any field is bound, so the log gets both the
                        // old and the new values.
                        var oldModel = Common.Define.BindHelper.CloneV2<Goods_Goods, Goods_Goods>.Trans(model);
                        var exist = db.Goods_Goods.FirstOrDefault(g => g.goodsName == p.goodsName && g.isDelete == (int)IsDelete.N);
                        // The name must not belong to another live goods row. Keeping the row's
                        // own current name passes even though exist then finds this same row.
                        if (exist == null || model.goodsName == p.goodsName)
                        {
                            
                            Type myInfo = typeof(Goods_Goods);
                            var goodsProperties = myInfo.GetProperties();
                            // Form fields are bound onto the entity by property name. Non-empty
                            // int and decimal values are converted, goodsName gets the trimmed name
                            // that was checked, and every other property is given the raw string.
                            foreach (var goodsProperty in goodsProperties)
                            {
                                string propName = goodsProperty.Name;
                                var value = propName == "goodsName" ? p.goodsName : context.Request.Form[propName];
                                // Missing or empty fields leave the stored value, so this action
                                // cannot set a property to an empty string. A non-numeric value
                                // for an int or decimal property throws and is reported as DBFail.
                                if (value!=null && value.ToString() != "")
                                {
                                    if (goodsProperty.PropertyType == typeof(Int32) || goodsProperty.PropertyType == typeof(Int32?))
                                    {
                                        goodsProperty.SetValue(model, Convert.ToInt32(value));
                                    }
                                    else if(goodsProperty.PropertyType == typeof(decimal) || goodsProperty.PropertyType == typeof(decimal?))
                                    {
                                        goodsProperty.SetValue(model, Convert.ToDecimal(value));
                                    }
                                    else
                                    {
                                        goodsProperty.SetValue(model, value);
                                    }
                                }

                            }
                            dao.Update(model);
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "商品列表", OperTypeEnum.编辑, model, oldModel);
                        }
                        else
                        {
                            // Renaming to a name another live row already uses leaves the row
                            // unchanged.
                            statusCode = (int)StatusCodeEnum.ParameterError;
                            info = "商品名称已存在";
                        }
                        

                    }
                }
                catch (Exception ex)
                {
                    statusCode = (int)StatusCodeEnum.DBFail;
                    info = StatusCodeEnum.DBFail.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);                  
                }
                finally
                {
                    data.statusCode = statusCode;
                    data.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(data));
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
        /// Row type for the list query. It adds the category names from the subqueries and a
        /// display name for isShelves.
        /// </summary>
        public class goodsResult : Goods_Goods
        {
            public string typeName { get; set; }
            public string subTypeName { get; set; }

            /// <summary>
            /// Maps isShelves to its IsShelves enum member name. The result is null when isShelves
            /// is null, and also when Enum.GetName finds no member with that value.
            /// </summary>
            public string isShelvesName
            {
                get { 
                    string isShelvesName = string.Empty;
                    if (isShelves.HasValue)
                    {
                        isShelvesName = Enum.GetName(typeof(Common.Define.Configure.IsShelves), isShelves);
                    }
                    else
                    {
                        isShelvesName = null;
                    }
                    return isShelvesName;
                }
                // Writes are discarded, so the value always comes from isShelves.
                set { }
            }
        }
    }
}

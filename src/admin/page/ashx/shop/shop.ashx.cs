/*
 * Handles the admin shop pages' AJAX calls and picks the action from the "act" parameter: a paged
 * shop list, a soft delete of one shop, a soft delete of several shops, or an edit of one shop.
 * Each write also keeps an admin account in step with the shop, matched by adminName equal to
 * shopName. CheckRole runs before the dispatch, and while isCheck is true each write also needs
 * its button id in permission.buttonIds. The list replies with {"total","rows"} JSON, the other
 * actions reply with a serialized ResultData, and successful actions are written to operLog.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Common.Define;
using Common.Security;
using Common.API;
using Model.API;
using Common;
using System.Data.Entity.Validation;
using System.Reflection;
using System.Data.SqlClient;
using System.Data;
using System.Transactions;
using System.Web.SessionState;
namespace quaveria.admin.page.ashx.shop
{
    /// <summary>
    /// shop 的摘要说明
    /// </summary>
    public class shop : BaseHandle
    {
            /// <summary>
            /// Passed to CheckRole. While true, the delete and edit branches also require the
            /// matching button id in permission.buttonIds.
            /// </summary>
            bool isCheck = true;
            
            public  override void AjaxProcess(HttpContext context)
            {
                var shopDao = new BaseDao<Model.Sys_Shop>();
                var adminDao = new BaseDao<Model.Sys_Admin>();
                context.Response.ContentType = "text/plain";
                var act = context.Request.Params["act"];
                // Runs before any act branch, so every action goes through the role check for the
                // shop list page.
                this.CheckRole("/admin/page/shop/shop_list.aspx", this.isCheck);

                 if (act == "getList")
                {
                    try
                    {
                        // Convert.ToInt32 turns a missing value into 0. Example: pageNumber 3 and
                        // pageSize 10 skip rownumber 1–20 and return rows 21–30.
                        var pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                        var pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                        var shopName = (context.Request.Params["shopName"] ?? "").Trim();
                        // A missing or empty isView becomes 0, which means no isView filter.
                        var isView = string.IsNullOrEmpty(context.Request.Params["isView"])?0:Convert.ToInt32(context.Request.Params["isView"]);
                        var prov = string.IsNullOrEmpty(context.Request.Params["prov"]) ? "0" : context.Request.Params["prov"];
                        var city = string.IsNullOrEmpty(context.Request.Params["city"]) ? "0" : context.Request.Params["city"];
                        var area = string.IsNullOrEmpty(context.Request.Params["area"]) ? "0" : context.Request.Params["area"];
                        var sortName = context.Request.Params["sortName"];
                        var orderBy = context.Request.Params["sortOrder"];
                        // A sort column is kept only if it names a Sys_Shop property, matched
                        // case-sensitively. Otherwise it is dropped and the query falls back to Id
                        // desc, so only real column names reach the ORDER BY text.
                        if (!string.IsNullOrEmpty(sortName) && typeof(Model.Sys_Shop).GetProperty(sortName) == null)
                        {
                            sortName = null;
                        }
                        // Any value other than "desc" in any letter case becomes "asc", so only
                        // these two words are spliced into the SQL.
                        orderBy = string.Equals(orderBy, "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
                        // The page query and the count query share this WHERE fragment and the
                        // same parameter values, so total always counts the same rows the pages
                        // come from.
                        var sqlStr = " isDelete = 2 ";
                        var sqlParams = new List<object>();
                        if (shopName != "")
                        {
                            // Each placeholder is named from the current list size, giving @p0,
                            // @p1 and so on in the order the values are added. This matches the
                            // positional parameter names that Database.SqlQuery gives to plain
                            // values.
                            sqlStr += " and shopName like @p" + sqlParams.Count;
                            sqlParams.Add("%" + shopName + "%");
                        }
                        if (isView != 0)
                        {
                            // isView is an int, so only its digits are concatenated into the text.
                            sqlStr += " and isView =" + isView;
                        }
                        if (prov != "0")
                        {
                            sqlStr += " and prov = @p" + sqlParams.Count;
                            sqlParams.Add(prov);
                        }
                        if (city != "0")
                        {
                            sqlStr += " and city = @p" + sqlParams.Count;
                            sqlParams.Add(city);
                        }
                        if (area != "0")
                        {
                            sqlStr += " and area = @p" + sqlParams.Count;
                            sqlParams.Add(area);
                        }

                        var cmdStr = "";

                        cmdStr += "SELECT TOP " + pageSize +
                            " * FROM ";
                        // When no valid sortName is given, the order is Id desc whatever sortOrder
                        // says.
                        cmdStr += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "Id" : sortName) + " " + (string.IsNullOrEmpty(sortName) ? "desc" : orderBy) + " ) AS rownumber,* ";

                        cmdStr += " FROM Sys_Shop ";
                        cmdStr += " where " + sqlStr;
                        // The outer query keeps rownumber > pageSize*(pageNumber-1) and TOP
                        // pageSize. With pageSize 10 and pageNumber 1, rows 1–10 are returned.
                        cmdStr += ")A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";

                        var shopList = db.Database.SqlQuery<Sys_Shop>(cmdStr, sqlParams.ToArray()).ToList();
                        var total_sql = "SELECT COUNT(*) FROM Sys_Shop where  " + sqlStr;

                        var total = db.Database.SqlQuery<int>(total_sql, sqlParams.ToArray()).FirstOrDefault();

                        var strJson = JsonConvert.SerializeObject(shopList);
                        // The reply is built by hand around the serialized rows, in the total/rows
                        // shape that the list page reads.
                        context.Response.Write("{\"total\":" + total + ",\"rows\":" + strJson + "}");
                        // The page name comes from the referrer: its last path segment with the
                        // query removed, so ".../shop/shop_list.aspx?x=1" gives "shop_list.aspx".
                        // With no referrer, null is passed.
                        base.operLog.SetOperLog<Model.Sys_Shop>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "门店列表", (int)OperTypeEnum.Type.GetList, null);
                    }
                    catch (Exception e)
                    {
                        // Any failure in the list branch is logged and answered with the
                        // server-error status instead of rows.
                        LogHelper.ErrorLog(this.GetType(), e);
                        context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                    }
                }
                if (act == "del")
                {
                    var resultData = new ResultData();
                    var status = (int)StatusCodeEnum.Success;
                    var info = StatusCodeEnum.Success.GetEnumText();

                    try
                    {
                        // The Delete button id is compared as a string against the permitted
                        // button ids.
                        if (!isCheck || permission.buttonIds.Contains(((int)ButtonEnum.Type.Delete).ToString()))
                        {
                            var id = Convert.ToInt32(context.Request.Form["id"]);
                            var shop = shopDao.GetById(id);
                            // The shop row is kept and only marked with IsDelete.Y.
                            shop.isDelete = (int)IsDelete.Y;
                            shopDao.Update(shop);

                            // The shop's login account is found by adminName equal to shopName and
                            // removed through adminDao. Only the first match is taken.
                            var admin = db.Sys_Admin.FirstOrDefault(a => a.adminName == shop.shopName);
                            adminDao.Delete(admin);
                            base.operLog.SetOperLog<Model.Sys_Shop>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "门店列表", (int)OperTypeEnum.Type.Delete, shop);
                        }
                        else
                        {
                            status = StatusCodeEnum.NoAuthorOprate.GetEnumValue();
                            info = StatusCodeEnum.NoAuthorOprate.GetEnumText();
                        }

                    }
                    catch (Exception e)
                    {
                        // Any exception, including a bad or missing id, turns the reply into Fail
                        // and is logged.
                        status = StatusCodeEnum.Fail.GetEnumValue();
                        info = StatusCodeEnum.Fail.GetEnumText();
                        LogHelper.ErrorLog(this.GetType(), e);
                    }
                    finally
                    {
                        // The finally block copies whichever status and info were set last, so
                        // success, no permission and failure all leave through the same reply.
                        resultData.statusCode = status;
                        resultData.info = info;
                    }
                    context.Response.Write(JsonConvert.SerializeObject(resultData));
                }
                if (act == "delRange")
                {
                    var resultData = new ResultData();
                    var status = (int)StatusCodeEnum.Success;
                    var info = StatusCodeEnum.Success.GetEnumText();

                    try
                    {
                        if (!isCheck || permission.buttonIds.Contains(((int)ButtonEnum.Type.Delete).ToString()))
                        {
                            // Expects a comma-separated id list such as "3, 7".
                            var ids = context.Request.Form["data"];
                            // An empty list does nothing and still replies Success. A missing
                            // field is null, so Split throws and the reply is Fail.
                            if (ids != "")
                            {
                                // Each id is parsed to int and joined again, so " 3, 7" becomes
                                // "3,7" and only integers reach the IN clause. A non-numeric item
                                // throws and gives Fail.
                                ids = string.Join(",", ids.Split(',').Select(x => Convert.ToInt32(x.Trim())));
                                var querySql = "select * from Sys_Shop where id in (" + ids + ")";
                                // The shops are read before the update so their names can be used
                                // for the admin lookups and the log.
                                var shops = db.Database.SqlQuery<Sys_Shop>(querySql).ToList();

                                // Marks every listed shop with isDelete = 1 in one statement.
                                var sql = "update Sys_Shop set isDelete = 1 where id in (" + ids + ")";
                                db.Database.ExecuteSqlCommand(sql);
                                foreach (var s in shops)
                                {
                                    // Removes the admin account linked to each shop by name.
                                    adminDao.Delete(db.Sys_Admin.FirstOrDefault(a => a.adminName == s.shopName));
                                }
                                base.operLog.SetOperLog<Model.Sys_Shop>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "门店列表", (int)OperTypeEnum.Type.DeleteRange, null, null, shops);
                            }
                        }
                        else
                        {
                            status = StatusCodeEnum.NoAuthorOprate.GetEnumValue();
                            info = StatusCodeEnum.NoAuthorOprate.GetEnumText();
                        }
                    }
                    catch (Exception e)
                    {
                        status = StatusCodeEnum.Fail.GetEnumValue();
                        info = StatusCodeEnum.Fail.GetEnumText();
                        LogHelper.ErrorLog(this.GetType(), e);
                    }
                    finally
                    {
                        resultData.statusCode = status;
                        resultData.info = info;
                    }
                    context.Response.Write(JsonConvert.SerializeObject(resultData));
                }
                if (act == "edit")
                {
                    var resultData = new ResultData();
                    var status = (int)StatusCodeEnum.Success;
                    var info = StatusCodeEnum.Success.GetEnumText();

                    try
                    {
                        // Edit needs the Update button id while isCheck is true.
                        if (!isCheck || permission.buttonIds.Contains(((int)ButtonEnum.Type.Update).ToString()))
                        {
                            var id = Convert.ToInt32(context.Request.Form["id"]);
                            // A missing shopName field throws here, which ends in Fail.
                            var shopName = context.Request.Form["shopName"].Trim();  
                            Sys_Shop shop = shopDao.GetById(id);
                            // Takes a copy before any change. The copy gives the old name for the
                            // admin lookup and the before-image for the log.
                            var shopOld = BindHelper.CloneV2<Sys_Shop, Sys_Shop>.Trans(shop);
                            // Looks for any shop not marked deleted (IsDelete.N) that already uses
                            // the requested name.
                            var isExists = db.Sys_Shop.FirstOrDefault(b => b.shopName == shopName && b.isDelete == (int)IsDelete.N);
                            // Allowed when no active shop has the name, or when the name is
                            // unchanged. Renaming shop A to a name that shop B already uses gives
                            // status 1001.
                            if (isExists == null || shop.shopName == shopName)
                            {

                                Type modelType = typeof(Model.Sys_Shop);
                                // Every Sys_Shop property is a candidate: a form field with the
                                // same name overwrites it, while a missing or empty field leaves
                                // the stored value as it was.
                                PropertyInfo[] ps = modelType.GetProperties();


                                foreach (var p in ps)
                                {
                                    var key = p.Name;
                                    // shopName uses the trimmed value that was checked for
                                    // uniqueness, not the raw form field.
                                    var value = key == "shopName" ? shopName : context.Request.Form[key];
                                    if (value != null && value.ToString() != "")
                                    {

                                        // Int and decimal properties, nullable or not, are
                                        // converted from text. Any other property receives the
                                        // string as it is, which fits string properties; other
                                        // types make SetValue throw and the reply is Fail.
                                        if (p.PropertyType == typeof(int) || p.PropertyType == typeof(int?))
                                        {
                                            p.SetValue(shop, Convert.ToInt32(value));
                                        }
                                        else if (p.PropertyType == typeof(decimal) || p.PropertyType == typeof(decimal?))
                                        {
                                            p.SetValue(shop, Convert.ToDecimal(value));
                                        }
                                        else
                                        {
                                            p.SetValue(shop, value);
                                        }
                                    }
                                    // The admin sync runs when the loop reaches shopName. It
                                    // copies shop.password as it stands at that point of the loop,
                                    // so it depends on the order of properties from GetProperties.
                                    if (key == "shopName")
                                    {
                                        // The account is looked up by the old name, so a rename
                                        // carries the existing account over to the new name.
                                        var admin = db.Sys_Admin.FirstOrDefault(a => a.adminName == shopOld.shopName);
                                        if (admin == null)
                                        {
                                            // With no linked account, a new one is created with
                                            // the shop's name and password and the 门店 role.
                                            admin = new Sys_Admin();
                                            admin.adminName = shop.shopName;
                                            admin.password = shop.password;
                                            admin.roleId = (int)RoleEnum.Type.门店;
                                            adminDao.Insert(admin);
                                        }
                                        else
                                        {
                                            admin.adminName = shop.shopName;
                                            admin.password = shop.password;
                                            admin.roleId = (int)RoleEnum.Type.门店;
                                            adminDao.Update(admin);
                                        }
                                    }
                                }

                                // The shop is saved after the loop. The admin account was already
                                // written by adminDao inside the loop.
                                shopDao.Update(shop);
                                base.operLog.SetOperLog<Model.Sys_Shop>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "门店列表", (int)OperTypeEnum.Type.Update, shop, shopOld);

                            }
                            else
                            {
                                // The fixed code 1001 marks a duplicate shop name.
                                status = 1001;
                                info = "门店名称已存在";
                            }

                        }
                        else
                        {
                            status = StatusCodeEnum.NoAuthorOprate.GetEnumValue();
                            info = StatusCodeEnum.NoAuthorOprate.GetEnumText();
                        }
                    }
                    catch (Exception e)
                    {
                        status = StatusCodeEnum.Fail.GetEnumValue();
                        info = StatusCodeEnum.Fail.GetEnumText();
                        LogHelper.ErrorLog(this.GetType(), e);
                    }
                    finally
                    {
                        resultData.statusCode = status;
                        resultData.info = info;
                    }
                    context.Response.Write(JsonConvert.SerializeObject(resultData));
                }

          
            }

            /// <summary>
            /// Always false, so the handler instance is not marked for reuse between requests.
            /// </summary>
            public bool IsReusable
            {
                get
                {
                    return false;
                }
            }

    }
}

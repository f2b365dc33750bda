/*
 * Handles the AJAX actions of the admin goods category page, chosen by the act parameter.
 * "getList" returns every category with isDelete 2 as one JSON array, without paging or a total.
 * "del" marks a category deleted only when no live child category and no live goods refer to it.
 * "edit" binds posted fields onto a category after checking that the new name is not used by
 * another live category. The write actions check permission for the matching button, report
 * through a ResultData built from status and info locals, and log any exception as DBFail.
 */
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Common;
using System.Reflection;

namespace quaveria.admin.page.ashx.goodsType
{
    public class goodsType : BaseHandle  
    {
        bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            var dao = new BaseDao<Sys_GoodsType>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole("/admin/page/goodsType/goodsType_list.aspx", isCheck);
            if (act == "getList")
            {
                try
                {
                    // The response is the bare array with no total wrapper, unlike the paged goods
                    // list.
                    string sql = "select * from Sys_GoodsType where isDelete = 2";
                    var list = db.Database.SqlQuery<Sys_GoodsType>(sql).ToList();
                    string jsonStr = JsonConvert.SerializeObject(list);
                    context.Response.Write(jsonStr);
                    SetLog.SetOperLog<Sys_GoodsType>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "商品分类列表", OperTypeEnum.列表);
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
                    // While isCheck is true, the delete button must be among permission's button
                    // ids, or the action returns NoAuthority.
                    if (isCheck && !permission.buttonIds.Contains(ButtonEnum.删除.ToString()))
                    {
                        statusCode = (int)StatusCodeEnum.NoAuthority;
                        info = StatusCodeEnum.NoAuthority.GetEnumText();
                    }
                    else
                    {
                        var p = new
                        {
                            id = Convert.ToInt32(context.Request.Form["id"])
                        };
                        // A live category whose pId is this id is a child. While one exists, the
                        // delete is refused before the goods are even checked.
                        var onTypeInfo = db.Sys_GoodsType.FirstOrDefault(g => g.pId == p.id && g.isDelete == (int)IsDelete.N);
                        if (onTypeInfo == null)
                        {
                            // Any live goods using this category as either its main type or its
                            // subtype also blocks the delete.
                            var goodsInfo = db.Goods_Goods.FirstOrDefault(g => (g.typeId == p.id || g.subTypeId == p.id) && g.isDelete == (int)IsDelete.N);
                            if (goodsInfo==null)
                            {
                                // The row is kept with isDelete set, so getList stops returning
                                // it. The logged model is the row after the change.
                                var model = dao.GetById(p.id);
                                model.isDelete = (int)IsDelete.Y;
                                dao.Update(model);
                                SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "商品分类列表", OperTypeEnum.删除, model);
                            }
                            else
                            {
                                // The two refusals use DefaultFail with different messages, so the
                                // client can tell goods from child categories.
                                statusCode = (int)StatusCodeEnum.DefaultFail;
                                info = "请先删除分类下的商品";
                            }
                            
                        }
                        else
                        {
                            statusCode = (int)StatusCodeEnum.DefaultFail;
                            info = "请先删除下级分类";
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
            if (act == "delRange")
            {
                var data = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    if (isCheck && !permission.buttonIds.Contains(ButtonEnum.删除.ToString()))
                    {

                        statusCode = (int)StatusCodeEnum.NoAuthority;
                        info = StatusCodeEnum.NoAuthority.GetEnumText();
                    }
                    else
                    {
                        var idArray = context.Request.Form["data"];
                        if (idArray != "")
                        {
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
                    // While isCheck is true, the edit button must be among permission's button
                    // ids, or nothing is read or written.
                    if (isCheck && !permission.buttonIds.Contains(ButtonEnum.修改.ToString()))
                    {
                        statusCode = (int)StatusCodeEnum.NoAuthority;
                        info = StatusCodeEnum.NoAuthority.GetEnumText();
                    }
                    else
                    {
                        var p = new
                        {
                            id = Convert.ToInt32(context.Request.Form["id"]),
                            goodsTypeName = context.Request.Form["goodsTypeName"].Trim()
                        };
                        var model = dao.GetById(p.id);
                        // The copy is taken before binding, so the log can show the old and new
                        // values side by side.
                        var oldModel = Common.Define.BindHelper.CloneV2<Sys_GoodsType, Sys_GoodsType>.Trans(model);


                        var exist = db.Sys_GoodsType.FirstOrDefault(b => b.goodsTypeName == p.goodsTypeName && b.isDelete == (int)IsDelete.N);
                        // A name held by another live category is refused with ParameterError.
                        // Submitting the category's own current name passes.
                        if (exist == null || model.goodsTypeName == p.goodsTypeName)
                        {
                            
                            Type myInfo = typeof(Sys_GoodsType);
                            var goodsTypeProperties = myInfo.GetProperties();
                            foreach (var goodsTypeProperty in goodsTypeProperties)
                            {
                                string propName = goodsTypeProperty.Name;
                                // goodsTypeName takes the trimmed value that was checked. Every
                                // other property reads the form field of the same name.
                                var value = propName == "goodsTypeName" ? p.goodsTypeName : context.Request.Form[propName];
                                // Missing or empty fields keep their stored values. Int and
                                // decimal properties are converted, and a value that fails to
                                // convert throws and yields DBFail.
                                if (value != null && value.ToString() != "")
                                {
                                    if (goodsTypeProperty.PropertyType == typeof(Int32) || goodsTypeProperty.PropertyType == typeof(Int32?))
                                    {
                                        goodsTypeProperty.SetValue(model, Convert.ToInt32(value));
                                    }
                                    else if (goodsTypeProperty.PropertyType == typeof(decimal) || goodsTypeProperty.PropertyType == typeof(decimal?))
                                    {
                                        goodsTypeProperty.SetValue(model, Convert.ToDecimal(value));
                                    }
                                    else
                                    {
                                        goodsTypeProperty.SetValue(model, value);
                                    }
                                }
                            }
                            // The update runs only after every posted field has been bound, so
                            // either the whole edit is saved or, on an exception, none of it.
                            dao.Update(model);
                            
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "商品分类列表", OperTypeEnum.编辑, model, oldModel);
                        }
                        else
                        {
                            statusCode = (int)StatusCodeEnum.ParameterError;
                            info = "商品分类名称已存在";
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
    }
}

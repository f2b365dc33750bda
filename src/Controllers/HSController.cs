/*
 * Serves three POST endpoints: one returns a single Sys_HSCulture record, one lists
 * Sys_HFServiceItem rows filtered and sorted for display, and one records an application from an
 * existing user as a Sys_HFApply row. Reads go through the Entity Framework context in db, while
 * the insert goes through hfApplyBaseDao. Every action fills its response the same way. The status
 * starts as Success200, and a caught exception switches it to ServiceError500 and logs it. The
 * finally block then copies the final code and text into the result, so body keeps its default
 * when an exception occurs.
 */
using quaveria.Models.QueryModel;
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;

namespace quaveria.Controllers
{
    /// <summary>
    /// 惠生活
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class HSController : ApiController
    {
        private BaseDao<User_Users> userBaseDao = null;
        private BaseDao<Sys_HFApply> hfApplyBaseDao = null;
        /// <summary>
        /// A fresh context is created per controller instance, and Web API creates a controller for
        /// each request, so tracked entities are not shared between requests.
        /// </summary>
        private quaveriaEntities db = null;
        public HSController()
        {
            userBaseDao = new BaseDao<User_Users>();
            hfApplyBaseDao = new BaseDao<Sys_HFApply>();
            db = new quaveriaEntities();
        }

        /// <summary>
        /// 详情
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<Sys_HSCulture> GetHS()
        {
            ResultObj<Sys_HSCulture> result = new ResultObj<Sys_HSCulture>();

            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                //案例详情
                Sys_HSCulture HSCulture = db.Sys_HSCulture.FirstOrDefault();


                // FirstOrDefault has no ordering, so when several rows exist the database decides
                // which one comes back. With an empty table the body is null and the status is
                // still Success200.
                result.body = HSCulture;

            }
            catch (Exception e)
            {
                statusCode = (int)StatusCodeEnum.ServiceError500;
                info = StatusCodeEnum.ServiceError500.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }

            return result;

        }

        /// <summary>
        /// 服务项目列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultList<Sys_HFServiceItem> GetHSServiceItem()
        {
            ResultList<Sys_HFServiceItem> result = new ResultList<Sys_HFServiceItem>();
            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            List<Sys_HFServiceItem> itemList = null;
            try
            {
                //服务项目列表
                itemList = db.Sys_HFServiceItem.Where(s => s.isDelete == (int)NormalStatus.使用 && s.isView == (int)IsOrNotType.是).OrderByDescending(s => s.sort).ToList();

                // Only rows whose isDelete equals NormalStatus.使用 and whose isView equals
                // IsOrNotType.是 are kept, highest sort first. No match yields an empty list, not
                // null.
                result.body = itemList;

            }
            catch (Exception e)
            {

                statusCode = (int)StatusCodeEnum.ServiceError500;
                info = StatusCodeEnum.ServiceError500.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }

            return result;

        }

        /// <summary>
        /// 报名
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultData HFApply(HFApplyQuery entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                // The applicant must already exist in User_Users; otherwise nothing is inserted
                // and UserNotExist is returned.
                User_Users user = db.User_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    Sys_HFApply apply = new Sys_HFApply();
                    apply.userId = entity.userId;
                    apply.name = entity.name;
                    apply.phone = entity.phone;
                    apply.prov = entity.prov;
                    apply.city = entity.city;
                    apply.area = entity.area;
                    apply.address = entity.address;
                    // ids is stored exactly as the request sends it.
                    apply.hfsiIds = entity.ids;//服务id
                    // The timestamp is stored as text in server local time, 24-hour and
                    // zero-padded, so values sort correctly as strings.
                    apply.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // Insert reports failure through its return value, and a false result maps to
                    // InsertFailed4006. An exception thrown inside it falls to the catch and gives
                    // ServiceError500.
                    var isTrue = hfApplyBaseDao.Insert(apply);
                    if (!isTrue)
                    {
                        statusCode = (int)StatusCodeEnum.InsertFailed4006;
                        info = StatusCodeEnum.InsertFailed4006.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.UserNotExist;
                    info = StatusCodeEnum.UserNotExist.GetEnumText();
                }



            }
            catch (Exception e)
            {
                statusCode = (int)StatusCodeEnum.ServiceError500;
                info = StatusCodeEnum.ServiceError500.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }

            return result;

        }



    }
}

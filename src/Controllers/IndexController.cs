/*
 * Serves the home page and related forms. GetIndex returns the first Sys_Index row along with
 * investment and shop lists for a fixed default region, and GetInvestmentAndShop runs the same two
 * lookups for a region sent by the client. Two endpoints write join applications and feedback
 * through their own BaseDao, each after confirming the user exists, and GetShopById returns one
 * shop. Every action defaults to Success200, switches to ServiceError500 and logs on any caught
 * exception, and sets status and info in finally.
 */
using quaveria.Models.QueryModel;
using quaveria.Models.ResultModel;
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;

namespace quaveria.Controllers
{
    /// <summary>
    /// 首页
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class IndexController : ApiController
    {

        private BaseDao<Sys_Index> baseDao = null;//轮播
        private BaseDao<Sys_FeedBack> feedBackBaseDao = null;//反馈
        private BaseDao<Sys_JoinApply> applyBaseDao = null;//报名
        /// <summary>
        /// Reads use this context directly; inserts go through the BaseDao fields above.
        /// </summary>
        private quaveriaEntities db = null;
        public IndexController()
        {
            baseDao = new BaseDao<Sys_Index>();
            applyBaseDao = new BaseDao<Sys_JoinApply>();
            feedBackBaseDao = new BaseDao<Sys_FeedBack>();
            db = new quaveriaEntities();
        }

        /// <summary>
        /// 列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<IndexResult> GetIndex()
        {
            ResultObj<IndexResult> result = new ResultObj<IndexResult>();

            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                IndexResult resultModel = new IndexResult();
                //首页信息
                Sys_Index index = db.Sys_Index.FirstOrDefault();

                //省市区
                PCA pca = new PCA();
                // A fixed default region is returned in pca so the client knows which province,
                // city and district the lists below belong to.
                pca.prov = "江苏省";
                pca.city = "南通市";
                pca.area = "崇川区";

                // Investments match on province and city only. Shops also match on district and
                // must pass isDelete=2 and isView=1, so a city-level investment list can come back
                // beside a district-level shop list.
                string subSql = "select * from Sys_Investment where prov='" + pca.prov + "' and city='" + pca.city + "' ";

                List<Model.Sys_Investment> investmentList = db.Database.SqlQuery<Model.Sys_Investment>(subSql).ToList();

                string shopSql = "select * from Sys_Shop where isDelete=2 and isView=1 and prov='" + pca.prov + "' and city='" + pca.city + "' and area='" + pca.area + "' ";
                List<Model.Sys_Shop> shopList = db.Database.SqlQuery<Model.Sys_Shop>(shopSql).ToList();

                // index is null when Sys_Index is empty; the lists are still returned.
                resultModel.index = index;
                resultModel.pca = pca;
                resultModel.investmentList = investmentList;
                resultModel.shopList = shopList;

                // body is set only after every query succeeds; if any query throws, the catch
                // leaves body at its default.
                result.body = resultModel;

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
        /// 列表
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<IndexSearchResult> GetInvestmentAndShop(IndexQuery entity)
        {
            ResultObj<IndexSearchResult> result = new ResultObj<IndexSearchResult>();

            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                IndexSearchResult resultModel = new IndexSearchResult();

                // Applies the same filters as GetIndex, with the region taken from the request and
                // passed as parameters.
                string subSql = "select * from Sys_Investment where prov=@prov and city=@city ";

                // A null field becomes an empty string, which matches only rows whose column is
                // empty. Omitting prov or city therefore returns no rows rather than every row.
                List<Model.Sys_Investment> investmentList = db.Database.SqlQuery<Model.Sys_Investment>(subSql,
                    new SqlParameter("@prov", entity.prov ?? string.Empty),
                    new SqlParameter("@city", entity.city ?? string.Empty)).ToList();

                string shopSql = "select * from Sys_Shop where isDelete=2 and isView=1 and prov=@prov and city=@city and area=@area ";
                // Fresh SqlParameter objects are built for this query because ADO.NET does not let
                // one parameter instance belong to two commands.
                List<Model.Sys_Shop> shopList = db.Database.SqlQuery<Model.Sys_Shop>(shopSql,
                    new SqlParameter("@prov", entity.prov ?? string.Empty),
                    new SqlParameter("@city", entity.city ?? string.Empty),
                    new SqlParameter("@area", entity.area ?? string.Empty)).ToList();

                // No pca is returned here; the client already holds the region it sent.
                resultModel.investmentList = investmentList;
                resultModel.shopList = shopList;

                result.body = resultModel;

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
        public ResultData JoinApply(JoinApplyQuery entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                // The applicant must exist in User_Users; otherwise UserNotExist is returned and
                // nothing is inserted.
                User_Users user = db.User_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    Sys_JoinApply apply = new Sys_JoinApply();
                    apply.userId = entity.userId;
                    apply.name = entity.name;
                    apply.phone = entity.phone;
                    apply.prov = entity.prov;
                    apply.city = entity.city;
                    apply.area = entity.area;
                    apply.address = entity.address;
                    // Uses local server time as zero-padded 24-hour text, the same format
                    // AddFeedBack uses.
                    apply.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // A false return maps to InsertFailed4005. Each insert endpoint here has its
                    // own failure code: 4005 for join applications and 4007 for feedback.
                    var isTrue = applyBaseDao.Insert(apply);
                    if (!isTrue)
                    {
                        statusCode = (int)StatusCodeEnum.InsertFailed4005;
                        info = StatusCodeEnum.InsertFailed4005.GetEnumText();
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

        /// <summary>
        /// 详情
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<Sys_Shop> GetShopById(QueryId entity)
        {
            ResultObj<Sys_Shop> result = new ResultObj<Sys_Shop>();

            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                //详情
                Sys_Shop shop = db.Sys_Shop.FirstOrDefault(s => s.id == entity.id);


                // Looks up by id alone, without the isDelete and isView filters the list queries
                // apply, so any stored shop can be returned. An unknown id yields a null body with
                // Success200.
                result.body = shop;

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
        /// 反馈
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultData AddFeedBack(FeedBackQuery entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                // Uses the same user check as JoinApply, so feedback from an unknown userId is
                // rejected with UserNotExist.
                User_Users user = db.User_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    Sys_FeedBack feedBack = new Sys_FeedBack();
                    feedBack.userId = entity.userId;
                    feedBack.name = entity.name;
                    feedBack.phone = entity.phone;
                    feedBack.content = entity.content;
                    feedBack.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // A false result from Insert becomes InsertFailed4007, while an exception from
                    // it falls through to ServiceError500.
                    var isTrue = feedBackBaseDao.Insert(feedBack);
                    if (!isTrue)
                    {
                        statusCode = (int)StatusCodeEnum.InsertFailed4007;
                        info = StatusCodeEnum.InsertFailed4007.GetEnumText();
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

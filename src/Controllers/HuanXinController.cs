/*
 * Backs a product section with four endpoints. One returns a single Sys_BrandPromotion record, one
 * builds the goods type tree together with the first page of goods for a default sub-type, one
 * pages goods for a requested sub-type, and one returns a single product by id. Type and goods
 * lists are read with raw SQL through db.Database.SqlQuery, while single records use LINQ on the
 * same context. Both goods-list endpoints share one paging scheme and attach three picture fields
 * from the first Sys_BaseSet row. On a caught exception every action returns ServiceError500 and
 * writes a log entry, with status and info set in finally.
 */
using quaveria.Models.QueryModel;
using quaveria.Models.ResultModel;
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
    /// 怀新生活
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class HuanXinController : ApiController
    {
        private BaseDao<Sys_BrandPromotion> baseDao = null;
        private BaseDao<Goods_Goods> goodsBaseDao = null;
        private quaveriaEntities db = null;
        public HuanXinController()
        {
            baseDao = new BaseDao<Sys_BrandPromotion>();
            goodsBaseDao = new BaseDao<Goods_Goods>();
            db = new quaveriaEntities();
        }


        /// <summary>
        /// 详情
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<Sys_BrandPromotion> GetBrandPromotion()
        {
            ResultObj<Sys_BrandPromotion> result = new ResultObj<Sys_BrandPromotion>();

            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                //详情
                Sys_BrandPromotion brandPromotion = db.Sys_BrandPromotion.FirstOrDefault();


                // This is the same first-row lookup as elsewhere: the body is null with Success200
                // when the table is empty.
                result.body = brandPromotion;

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
        /// 商品列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<HuanXinResult> GetGoods(PagesQuery entity)
        {
            ResultObj<HuanXinResult> result = new ResultObj<HuanXinResult>();
            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                HuanXinResult resultModel = new HuanXinResult();
                List<TypeResult> typeList = new List<TypeResult>();

                //获取所有商品类型
                string subSql = "select id,goodsTypeName,pId from Sys_GoodsType where isDelete=2 and isView=1 order by sort desc";
                // One query loads every visible type, parents and children alike, already ordered
                // by sort descending. The tree is then built in memory from this list instead of
                // running one query per parent.
                List<SubTypeResult> subList = db.Database.SqlQuery<SubTypeResult>(subSql).ToList();
                //获取主商品类型
                var goodsTypeList = subList.Where(t => t.pId == 0).ToList();
                // Top-level types are those with pId 0. subTypeId stays 0 when there are no
                // top-level types, and in that case the goods query looks for subTypeId=0.
                int subTypeId = 0;
                for (int i = 0; i < goodsTypeList.Count(); i++)
                {

                    TypeResult type = new TypeResult();
                    type.id = goodsTypeList[i].id;
                    type.goodsTypeName = goodsTypeList[i].goodsTypeName;
                    // ToList runs the filter inside this iteration. The for loop shares one i
                    // across iterations, so a deferred query would read i after the loop ends and
                    // index past the list.
                    type.subGoodsTypeList = subList.Where(t => t.pId == goodsTypeList[i].id).ToList();
                    typeList.Add(type);

                    // Only the first top-level type decides the default sub-type: its first child,
                    // or 0 if it has none. For example, parents A then B, with A having children 7
                    // then 9, gives subTypeId 7.
                    if (i == 0)
                    {
                        subTypeId = type.subGoodsTypeList.Count == 0 || type.subGoodsTypeList[0] == null ? 0 : type.subGoodsTypeList[0].id;
                    }

                }

                //获取第一个子类商品
                string sql = "";
                // The same where clause feeds the page query and the count query, so total counts
                // every matching product, not just this page.
                string where = " where isDelete=2 and isShelves=1 and subTypeId=" + subTypeId;
                sql += " SELECT top " + entity.pageSize + " * FROM ";
                sql += @" (SELECT ROW_NUMBER() OVER ( ORDER BY sort desc ) AS rownumber,*  from Goods_Goods " + where;
                // Paging is 1-based. ROW_NUMBER numbers rows by sort descending, and the outer
                // query keeps rows numbered above pageSize*(pageIndex-1), taking at most pageSize
                // of them. With pageSize 10 and pageIndex 3 the filter is rownumber > 20, and
                // pageSize 0 returns no rows.
                sql += " ) A where rownumber >" + (entity.pageSize * (entity.pageIndex - 1));
                //商品列表
                List<Goods_Goods> goodsList = db.Database.SqlQuery<Goods_Goods>(sql).ToList();

                //当前总条数
                string countSql = "SELECT COUNT(*) FROM [Goods_Goods] " + where;
                int total = db.Database.SqlQuery<int>(countSql).FirstOrDefault();

                //额外提供3张图
                Sys_BaseSet baseSet = db.Sys_BaseSet.FirstOrDefault();
                GYJPic gyjPic = new GYJPic();
                // Without a Sys_BaseSet row the three picture fields stay at their defaults
                // instead of failing the request.
                if (baseSet != null)
                {
                    gyjPic.guanjunPic = baseSet.guanjunPic;
                    gyjPic.yajunPic = baseSet.yajunPic;
                    gyjPic.jijunPic = baseSet.jijunPic;
                }

                GoodsResult goodsResult = new GoodsResult();
                goodsResult.goodsList = goodsList;
                goodsResult.total = total;

                resultModel.typeList = typeList;
                resultModel.goodsResult = goodsResult;
                // gyjPic is set after goodsResult is attached to resultModel. It still reaches the
                // response because resultModel holds a reference to the same object.
                goodsResult.gyjPic = gyjPic;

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
        /// 按子类获取商品列表
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<GoodsResult> GetGoodsBySubTypeId(GoodsQuery entity)
        {
            ResultObj<GoodsResult> result = new ResultObj<GoodsResult>();

            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                GoodsResult goodsResult = new GoodsResult();

                //获取子类商品
                string sql = "";
                // Paging and counting work as in GetGoods, but the sub-type comes from the request
                // instead of the first type in the tree, and no type list is built. The where
                // clause is reused so that total matches the filtered set.
                string where = " where isDelete=2 and isShelves=1 and subTypeId=" + entity.subTypeId;
                sql += " SELECT top " + entity.pageSize + " * FROM ";
                sql += @" (SELECT ROW_NUMBER() OVER ( ORDER BY sort desc ) AS rownumber,*  from Goods_Goods " + where;
                sql += " ) A where rownumber >" + (entity.pageSize * (entity.pageIndex - 1));
                //商品列表
                List<Goods_Goods> goodsList = db.Database.SqlQuery<Goods_Goods>(sql).ToList();

                //当前总条数
                string countSql = "SELECT COUNT(*) FROM [Goods_Goods] " + where;
                int total = db.Database.SqlQuery<int>(countSql).FirstOrDefault();

                //额外提供3张图
                Sys_BaseSet baseSet = db.Sys_BaseSet.FirstOrDefault();
                GYJPic gyjPic = new GYJPic();
                if (baseSet != null)
                {
                    gyjPic.guanjunPic = baseSet.guanjunPic;
                    gyjPic.yajunPic = baseSet.yajunPic;
                    gyjPic.jijunPic = baseSet.jijunPic;
                }

                goodsResult.goodsList = goodsList;
                goodsResult.total = total;
                goodsResult.gyjPic = gyjPic;

                result.body = goodsResult;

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
        /// 商品详情
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<Goods_Goods> GetGoodsById(QueryId entity)
        {
            ResultObj<Goods_Goods> result = new ResultObj<Goods_Goods>();

            int statusCode = (int)StatusCodeEnum.Success200;
            string info = StatusCodeEnum.Success200.GetEnumText();
            try
            {
                //商品详情
                Goods_Goods goods = db.Goods_Goods.FirstOrDefault(g => g.id == entity.id);


                // There is no isDelete or isShelves filter here, so a product missing from the
                // lists can still be fetched by id. An unknown id gives a null body with
                // Success200.
                result.body = goods;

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

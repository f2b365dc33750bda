/*
 * Serves the mobile-facing HTTP POST endpoints for the shop, cart and service-order flow. A client
 * finds shops sorted by distance and opens one with its service list. It then fills a per-shop
 * cart, prices selected cart rows, and turns them into an order inside a TransactionScope. After
 * that, the order moves through states by the owning user's later calls. Every action reads and
 * writes through one entity context, mixing LINQ, the generic BaseDao helpers and hand-built SQL
 * strings. Each action starts with a success status and swaps it for an error code on a failed
 * check or a caught exception; finally always copies the status onto the returned envelope.
 */
using quaveria.Models.QueryModel;
using quaveria.Models.ResultModel;
using Common;
using Common.Define;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Data.SqlClient;
using WxPayAPI;
using System.Transactions;
using Common.FileHelper;
using System.Web;
using Common.API;
using System.Web.Http.Cors;
using OrderState = Common.Define.Configure.OrderState;
namespace quaveria.Controllers
{
    /// <summary>
    /// The CORS attribute accepts any origin, header and HTTP method for every action of this
    /// controller.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]//跨域访问
    public class XiHuController : System.Web.Http.ApiController
    {
        #region 声明
        private BaseDao<Sys_Shop> baseDao = null;
        private BaseDao<User_Users> userBaseDao = null;
        private BaseDao<Sys_ServiceOrder> orderBaseDao = null;
        private BaseDao<Sys_ShoppingCart> shoppingCartBaseDao = null;
        /// <summary>
        /// One entity context per controller instance, shared by every LINQ query and raw SQL call
        /// in the actions below. Entities it loads are handed to the BaseDao helpers for Update and
        /// Delete.
        /// </summary>
        private quaveriaEntities db = null;
        public XiHuController()
        {
            this.baseDao = new BaseDao<Sys_Shop>();
            this.userBaseDao = new BaseDao<User_Users>();
            this.orderBaseDao = new BaseDao<Sys_ServiceOrder>();
            this.shoppingCartBaseDao = new BaseDao<Sys_ShoppingCart>();
            this.db = new quaveriaEntities();
        }
        #endregion
        #region 店铺
        /// <summary>
        /// 根据经纬度获取指定距离内的门店并根据距离排序
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultObj<ShopResult> GetShopListBylnglat(ShopQuery entity)
        {
            // Every action follows the same envelope pattern: statusCode and info start as 请求成功, a
            // failed check or the catch block overwrites them, and finally copies them onto the
            // result. So the caller gets a status on every path, and body stays null unless the
            // success branch filled it.
            ResultObj<ShopResult> result = new ResultObj<ShopResult>();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                ShopResult model = new ShopResult();
                string pageStr = "";
                // Only shops with isDelete=2, isView=1 and isService=1 are listed. The same filter
                // feeds the count query, so total matches the paged set.
                string whereStr = " where isDelete=2 and isView=1 and isService=1 ";
                string orderStr = " order by id ";
                string longitudeZb = ""; //经度
                string latitudeZb = "";   //纬度
                string kmStr = ""; //公里
                // lnglat is read as "longitude,latitude". Without it, shops are ordered by id and
                // no distance is computed.
                if (!string.IsNullOrEmpty(entity.lnglat))
                {
                    // Parsing to double and printing back with the invariant culture gives a
                    // dot-decimal numeric text before it is spliced into SQL. A non-numeric part,
                    // or a string with no comma (index 1 out of range), throws and ends up as
                    // 服务器错误.
                    longitudeZb = double.Parse(entity.lnglat.Split(',')[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);  //当前用户位置的经度坐标
                    latitudeZb = double.Parse(entity.lnglat.Split(',')[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);  //当前用户位置的纬度坐标
                    // Haversine distance in km between the user and each shop's latitude/longitude
                    // columns (degrees converted to radians with PI()/180), using an earth radius
                    // of 6378.138 km.
                    kmStr += "ROUND((ROUND(6378.138 * 2 * ASIN(SQRT(POWER(SIN((" + latitudeZb + " * PI() / 180 - latitude * PI() / 180) / 2),2) + ";
                    kmStr += "COS(" + latitudeZb + "  * PI() / 180) * COS(latitude * PI() / 180) * ";
                    // The inner ROUND keeps seven decimals (multiply by 10^7, round to 0, divide
                    // back), and the outer ROUND leaves one decimal. For example, 2.34567 km
                    // becomes 2.3.
                    kmStr += "POWER(SIN((" + longitudeZb + " * PI() / 180 - longitude * PI() / 180) / 2),2))) * 10000000,0)/10000000),1) ";
                    orderStr = " order by " + kmStr;
                }
                // ROW_NUMBER paging: the inner query numbers rows in the chosen order, and the
                // outer one takes the first pageSize rows past pageSize*(pageIndex-1). With
                // pageSize 10 and pageIndex 3 that is rows 21 to 30. A pageIndex of 0 or 1 both
                // yield the first page.
                pageStr += " SELECT top " + entity.pageSize + " * FROM ";
                // The same distance expression is selected as distance_km. Without coordinates the
                // column is NULL, so ShopKM still gets the column it maps. Rows are ranked by
                // distance, not filtered by it.
                pageStr += " (SELECT ROW_NUMBER() OVER ( " + orderStr + " ) AS rownumber,*," + (kmStr == "" ? "NULL" : kmStr) + " as distance_km from Sys_Shop " + whereStr;
                pageStr += " ) A where rownumber >" + (entity.pageSize * (entity.pageIndex - 1));
                List<ShopKM> shopList = db.Database.SqlQuery<ShopKM>(pageStr).ToList<ShopKM>();
                // Counts every shop passing whereStr, independent of the page, for the client's
                // pager.
                string sql = "SELECT COUNT(*) FROM Sys_Shop " + whereStr;
                int total = db.Database.SqlQuery<int>(sql).FirstOrDefault<int>();
                model.shopList = shopList;
                model.total = total;
                result.body = model;
            }
            catch (Exception ex)
            {
                // Any exception, including parse failures and null references from missing rows,
                // is logged and reported only as 服务器错误. The partly built body is kept only if it
                // was already assigned.
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                // Runs on every path, so even the error branches return the status set just
                // before.
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        /// <summary>
        /// 根据Id获取门店
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultObj<XhShop> GetXHShopById(XiHuQuery entity)
        {
            ResultObj<XhShop> result = new ResultObj<XhShop>();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                // The user must exist, but nothing ties the shop to the user. The check only
                // rejects unknown userIds with 账户信息异常.
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);  //当前用户
                if (userInfo != null)
                {
                    XhShop shop = new XhShop();
                    // Adds a score column: the sum of score over the shop's 已完成 orders divided by
                    // their count, cast to two decimals. With scores 4 and 5 this gives 9/2.00 =
                    // 4.50. With no completed orders SUM is NULL, so isnull falls back to 5.
                    // COUNT(id) also counts completed rows whose score is NULL.
                    string sql = "select *,isnull((select cast (SUM(score)/(COUNT(id)+0.00) as NUMERIC(18,2)) from Sys_ServiceOrder where orderState=" + (int)OrderState.已完成 + " and shopId=" + entity.shopId + "),5) as score from Sys_Shop where id=" + entity.shopId;
                    shop = db.Database.SqlQuery<XhShop>(sql).FirstOrDefault<XhShop>();
                    // Visible, non-deleted service types sorted by sort descending. The first one
                    // is the tab whose services are preloaded. With no types, id 0 is used, which
                    // normally matches no service.
                    List<Sys_ServiceType> serviceTypeList = db.Sys_ServiceType.Where(s => s.isDelete == (int)NormalStatus.使用 && s.isView == (int)IsOrNotType.是).OrderByDescending(s => s.sort).ToList();  //servicetype服务类型可见+未删除
                    int serviceTypeId = serviceTypeList.Count > 0 ? serviceTypeList[0].id : 0; //取得服务类型id
                    // These preloaded services are not sorted, unlike GetServiceByTypeId, which
                    // orders by sort descending.
                    List<Sys_Service> serviceList = db.Sys_Service.Where(s => (s.serviceTypeId == serviceTypeId) && s.isDelete == (int)NormalStatus.使用 && s.isShelves == (int)IsOrNotType.是).ToList();  //service可见+未删除+类型id查找的是当前用户需要的
                    // Returns the user's existing cart rows for this shop, joined to their
                    // service, so the page can show quantities already chosen.
                    string sqlStr = "select * from Sys_ShoppingCart sc inner join Sys_Service s on sc.serviceId = s.id where sc.shopId = " + entity.shopId + " and sc.userId = " + entity.userId;
                    List<ShoppingCartResult> existingShoppingCartList = db.Database.SqlQuery<ShoppingCartResult>(sqlStr).ToList(); //用户之前加入购物车的数据
                    // If shopId matches no shop, shop is null here and the assignment throws,
                    // which the catch turns into 服务器错误.
                    shop.serviceTypeList = serviceTypeList;
                    shop.serviceList = serviceList;
                    shop.shoppingCartList = existingShoppingCartList;
                    result.body = shop;
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        #endregion
        #region 服务
        /// <summary>
        /// 根据服务类型Id获取服务
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultList<Sys_Service> GetServiceByTypeId(QueryUserIdId entity)
        {
            ResultList<Sys_Service> result = new ResultList<Sys_Service>();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);  //当前用户
                if (userInfo != null)
                {
                    // Lists on-shelf, non-deleted services of one type, highest sort first. The id
                    // field of the query carries the service type id.
                    List<Sys_Service> serviceList = db.Sys_Service.Where(s => (s.serviceTypeId == entity.id) && s.isDelete == (int)NormalStatus.使用 && s.isShelves == (int)IsOrNotType.是).OrderByDescending(s => s.sort).ToList();  //service可见+未删除+类型id查找的是当前用户需要的
                    result.body = serviceList;
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        #endregion
        #region 购物车
        /// <summary>
        /// 获取当前门店用户购物车数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultList<ShoppingCartResult> GetShoppingCartByShopIdAndUserId(ClearShoppingCartQuery entity)
        {
            ResultList<ShoppingCartResult> result = new ResultList<ShoppingCartResult>();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);  //当前用户
                if (userInfo != null)
                {
                    // Same cart-plus-service join used by GetXHShopById, scoped to one user and
                    // one shop.
                    string sql = "select * from Sys_ShoppingCart sc inner join Sys_Service s on sc.serviceId = s.id where sc.shopId = " + entity.shopId + " and sc.userId = " + entity.userId;
                    List<ShoppingCartResult> shoppingCartList = db.Database.SqlQuery<ShoppingCartResult>(sql).ToList<ShoppingCartResult>();
                    result.body = shoppingCartList;
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        /// <summary>
        /// 增加一条购物车数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultData AddShoppingCart(AddShoppingCartQuery entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);  //当前用户
                if (userInfo != null)
                {
                    bool flag = true;
                    // The service must exist; its serviceTypeId is copied onto a new cart row. Its
                    // shelf and delete flags are not checked here.
                    Sys_Service serviceInfo = db.Sys_Service.FirstOrDefault(g => g.id == entity.serviceId);  //服务
                    if (serviceInfo != null)
                    {
                        // A cart row is keyed by user, service and shop, so adding the same
                        // service again merges into the existing row instead of duplicating it.
                        Sys_ShoppingCart shoppingCart = db.Sys_ShoppingCart.FirstOrDefault(s => s.userId == entity.userId && s.serviceId == entity.serviceId && s.shopId == entity.shopId);
                        if (shoppingCart == null)
                        {
                            shoppingCart = new Sys_ShoppingCart();
                            shoppingCart.userId = entity.userId;
                            shoppingCart.shopId = entity.shopId;
                            shoppingCart.serviceId = entity.serviceId;
                            shoppingCart.serviceTypeId = serviceInfo.serviceTypeId;
                            shoppingCart.num = entity.num;
                            // insDateTime is stored as local-time text in "yyyy-MM-dd HH:mm:ss"
                            // form.
                            shoppingCart.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            flag &= shoppingCartBaseDao.Insert(shoppingCart);
                        }
                        else
                        {
                            // Quantities accumulate: an existing 2 plus a request of 3 leaves 5.
                            // num is not range-checked, so a negative request lowers the stored
                            // count.
                            shoppingCart.num = shoppingCart.num + entity.num;
                            flag &= shoppingCartBaseDao.Update(shoppingCart);
                        }
                        // flag carries the Insert or Update outcome. A false result becomes
                        // 购物车添加失败 even though no exception occurred.
                        if (!flag)
                        {
                            statusCode = (int)StatusCodeEnum.购物车添加失败;
                            info = StatusCodeEnum.购物车添加失败.GetEnumText();
                        }
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.服务不存在;
                        info = StatusCodeEnum.服务不存在.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        /// <summary>
        /// 编辑或删除一条购物车数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultData EditDelShoppingCart(EditShoppingCartQuery entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);  //当前用户
                if (userInfo != null)
                {
                    // Matching on both id and userId means a user can only touch their own cart
                    // rows. A foreign or unknown id lands in the 购物车更新失败 branch below.
                    Sys_ShoppingCart shoppingCart = db.Sys_ShoppingCart.FirstOrDefault(s => s.id == entity.id && s.userId == entity.userId);
                    if (shoppingCart != null)
                    {
                        bool flag = false;
                        // A quantity of 0 removes the row; any other value replaces the quantity
                        // outright rather than adding to it.
                        if (entity.num == 0) //为0则是删除
                        {
                            flag = shoppingCartBaseDao.Delete(shoppingCart);
                            if (!flag)
                            {
                                statusCode = (int)StatusCodeEnum.购物车删除失败;
                                info = StatusCodeEnum.购物车删除失败.GetEnumText();
                            }
                        }
                        else //否则是修改
                        {
                            // Sets an absolute count: a row at 5 with num 2 becomes 2. Unlike
                            // AddShoppingCart, no existing value is added.
                            shoppingCart.num = entity.num;
                            flag = shoppingCartBaseDao.Update(shoppingCart);
                            if (!flag)
                            {
                                statusCode = (int)StatusCodeEnum.购物车更新失败;
                                info = StatusCodeEnum.购物车更新失败.GetEnumText();
                            }
                        }
                    }
                    else
                    {
                        // A missing row reports the same code as a failed update, so the caller
                        // cannot tell the two apart.
                        statusCode = (int)StatusCodeEnum.购物车更新失败;
                        info = StatusCodeEnum.购物车更新失败.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);//记录日志
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        /// <summary>
        /// 清空购物车
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultData ClearShoppingCart(ClearShoppingCartQuery entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);  //当前用户
                if (userInfo != null)
                {
                    // Removes all of this user's rows for the shop in one statement. Zero matching
                    // rows still counts as success.
                    string sql = "delete from Sys_ShoppingCart where userId=" + entity.userId + " and shopId=" + entity.shopId;
                    db.Database.ExecuteSqlCommand(sql);
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);//记录日志
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        #endregion
        #region 下订
        /// <summary>
        /// 选择购物车商品页面的数据获取
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultObj<SettlementRangeResult> SettlementRange(SettlementRangeQuery entity)
        {
            ResultObj<SettlementRangeResult> result = new ResultObj<SettlementRangeResult>();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);  //当前用户
                if (userInfo != null)
                {
                    // An empty or null id list skips the block, so the reply is success with a
                    // null body.
                    if (!string.IsNullOrEmpty(entity.shoppingCartIds)) //有数据
                    {
                        SettlementRangeResult model = new SettlementRangeResult();
                        // The shop is loaded only for display; a null shop (unknown shopId) is
                        // returned as is.
                        Sys_Shop shopInfo = db.Sys_Shop.FirstOrDefault(s => s.id == entity.shopId); //门店
                        // Each comma-separated id is parsed as an int and joined back. "3, 5"
                        // becomes "3,5", so the IN list below holds only integers. Any non-numeric
                        // piece throws and is reported as 服务器错误.
                        string cartIds = string.Join(",", entity.shoppingCartIds.Split(',').Select(x => int.Parse(x)));
                        string sql = "select ";
                        sql += " sc.id as shoppingCartId,s.id as serviceId,s.serviceName,s.servicePic,s.servicePrice,sc.num ";
                        sql += " from Sys_ShoppingCart sc ";
                        sql += " inner join Sys_Service s on s.id = sc.serviceId ";
                        // Filtering on sc.userId as well as the id list drops cart ids belonging
                        // to other users instead of pricing them.
                        sql += " where sc.userId =" + entity.userId + " and sc.id in (" + cartIds + ") ";
                        List<Settlement> shoppingCartList = db.Database.SqlQuery<Settlement>(sql).ToList<Settlement>();
                        model.settlementList = shoppingCartList;
                        model.shop = shopInfo;
                        // The user's stored name and phone prefill the contact fields that
                        // CreateOrderRange later writes back to the user.
                        model.name = userInfo.name;
                        model.phone = userInfo.phone;
                        result.body = model;
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        /// <summary>
        /// 下单
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultData CreateOrderRange(CreateOrderRangeQuery entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);  //当前用户
                if (userInfo != null)
                {
                    // As in SettlementRange, an empty id list returns success without creating
                    // anything.
                    if (!string.IsNullOrEmpty(entity.shoppingCartIds)) //有数据
                    {
                        // One timestamp feeds both the order number and insDateTime, so the two
                        // agree.
                        DateTime nowTime = DateTime.Now; //订单生成时间
                        // Same normalisation and ownership-filtered query as SettlementRange, so
                        // the order is priced from current service prices rather than client-sent
                        // values.
                        string cartIds = string.Join(",", entity.shoppingCartIds.Split(',').Select(x => int.Parse(x)));
                        string sql = "select ";
                        sql += " sc.id as shoppingCartId,s.id as serviceId,s.serviceName,s.servicePic,s.servicePrice,sc.num ";
                        sql += " from Sys_ShoppingCart sc ";
                        sql += " inner join Sys_Service s on s.id = sc.serviceId ";
                        sql += " where sc.userId =" + entity.userId + " and sc.id in (" + cartIds + ") ";
                        List<Settlement> shoppingCartList = db.Database.SqlQuery<Settlement>(sql).ToList<Settlement>();
                        string orderItemSql = ""; //订单详情
                        decimal totalPrice = 0;
                        // Builds one INSERT per cart row with the literal token orderIdStr in
                        // place of the order id. The id exists only after the order row is
                        // inserted, and the token is replaced then. Prices and quantities come
                        // from the query, not from the request.
                        foreach (Settlement item in shoppingCartList)
                        {
                            orderItemSql += " INSERT INTO [quaveria].[dbo].[Sys_ServiceOrderItem] ";
                            orderItemSql += " ([serviceOrderId],[userId],[shopId],[serviceId],[num],[servicePrice]) VALUES ";
                            orderItemSql += " (orderIdStr," + entity.userId + "," + entity.shopId + "," + item.serviceId + "," + item.num + "," + item.servicePrice + ") ";
                            // Running total of price times quantity. Rows at 20×2 and 15×1 give
                            // 55.
                            totalPrice += Convert.ToDecimal(item.servicePrice * item.num);
                        }
                        Sys_ServiceOrder model = new Sys_ServiceOrder();
                        // Order number is the local time down to ten-thousandths of a second, e.g.
                        // "yyyyMMddHHmmssffff" gives 18 digits. Two orders in the same tick would
                        // share a number.
                        model.orderNO = nowTime.ToString("yyyyMMddHHmmssffff"); //订单编号
                        model.userId = entity.userId;
                        model.shopId = entity.shopId;
                        // New orders always start in 待接受, the only state CancelOrder and
                        // DaoDianOrder accept.
                        model.orderState = (int)OrderState.待接受;
                        model.insDateTime = nowTime.ToString("yyyy-MM-dd HH:mm:ss");
                        model.totalPrice = totalPrice;
                        model.name = entity.name;
                        model.phone = entity.phone;
                        model.remark = entity.remark; //备注
                        Sys_Shop shopInfo = db.Sys_Shop.FirstOrDefault(s => s.id == entity.shopId); //门店
                        // All writes below run in one ambient transaction. If Complete is not
                        // called, disposing the scope rolls back every enlisted write: the user
                        // update, the order, the cart deletion and the item rows.
                        using (TransactionScope ts = new TransactionScope())
                        {
                            bool flag = true;
                            // The contact entered for the order overwrites the user's saved name
                            // and phone.
                            userInfo.name = entity.name;
                            userInfo.phone = entity.phone;
                            flag &= userBaseDao.Update(userInfo);
                            // Insert must run before the Replace so that model.id holds the
                            // generated key. Replacing earlier would write the id's default value
                            // into every item row.
                            flag &= orderBaseDao.Insert(model); //先插入数据才会产生Id，才能保持订单详情
                            orderItemSql = orderItemSql.Replace("orderIdStr", model.id.ToString());
                            // The ordered rows are removed from the cart inside the same
                            // transaction, so a rollback restores them.
                            flag &= shoppingCartBaseDao.DeleteRange(entity.shoppingCartIds);//批量删除购物车数据
                            // ExecuteSqlCommand runs the whole INSERT batch and returns the summed
                            // affected-row count. With no priced rows the script is empty and 0 is
                            // used instead of executing it.
                            int result1 = orderItemSql == "" ? 0 : db.Database.ExecuteSqlCommand(orderItemSql);//批量插入订单详情
                            // Commits only if every requested id produced exactly one item row and
                            // all DAO calls succeeded. Ids "3,7" where 7 is another user's row
                            // insert 1 item against 2 ids, and the duplicate list "3,3" also
                            // inserts 1 against 2; both roll back with 订单创建失败.
                            if (entity.shoppingCartIds.Split(',').Count() == result1 && flag)
                            {
                                // Complete only marks the scope; the commit happens when the using
                                // block disposes, after the two notifications. An exception from
                                // either notification is caught below and reported as 服务器错误 even
                                // though Complete has already been called.
                                ts.Complete();
                                //推送短信
                                SendSmsHelper.sendSms("示例商城", "SMS_TEMPLATE_CODE", shopInfo.phone, "{\"consignee\":\"" + entity.name + "\", \"number\":\"" + entity.phone + "\"}");
                                //推送服务通知(同一个openid只能推送500次)
                                Access_Token token = GetWx.Get_Access_Token();
                                // Fetches an access token through GetWx and builds the WeChat
                                // template-message send URL from it.
                                var url_tpl = "https://api.weixin.qq.com/cgi-bin/message/template/send?access_token=" + token._access_token;  //发送模板消息的URL地址
                                // Hand-assembled JSON addressed to the user's openId. It links to
                                // the order detail page by model.id and fills keyword1 with the
                                // order number and keyword2 with the total price. Values are
                                // concatenated without escaping.
                                string post_datas = "{ \"touser\":\""
                                                  + userInfo.openId
                                                  + "\",\"template_id\":\"WX_TEMPLATE_ID\",\"url\":\"http://app.example/h5/index.html#/pages/wode/detail?id="
                                                  + model.id + "\", \"data\":{\"first\":{\"value\":\"您的洗护订单下单成功\",\"color\":\"#173177\"},\"keyword1\":{\"value\":\"" + model.orderNO
                                                  + "\",\"color\":\"#173177\"},\"keyword2\":{\"value\":\"" + model.totalPrice
                                                  + "\",\"color\":\"#173177\"},\"remark\":{\"value\":\"请查看!\",\"color\":\"#173177\"}} }";
                                GetWx.RequestPost(post_datas, url_tpl);  //发送请求将消息模版
                            }
                            else
                            {
                                // Any mismatch or DAO failure leaves the scope uncompleted, so its
                                // disposal undoes every write and no message is sent.
                                statusCode = (int)StatusCodeEnum.订单创建失败;
                                info = StatusCodeEnum.订单创建失败.GetEnumText();
                            }
                        }
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        #endregion
        #region 订单
        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultObj<OrderListResult> GetOrderListByState(GetOrderListByStateQuery entity)
        {
            //获取筛选条件订单
            ResultObj<OrderListResult> result = new ResultObj<OrderListResult>();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);  //当前用户
                if (userInfo != null)
                {
                    OrderListResult model = new OrderListResult();
                    // Orders are always limited to the requesting user. An orderState of 0 means
                    // all states; any other value filters to that state.
                    string whereStr = " where userId=" + entity.userId;
                    if (entity.orderState != 0)
                    {
                        whereStr += " and orderState=" + entity.orderState;
                    }
                    string pageStr = "";
                    // Same ROW_NUMBER paging as the shop list, newest id first. pageSize 20 and
                    // pageIndex 2 return rows 21 to 40.
                    pageStr += " SELECT top " + entity.pageSize + " * FROM ";
                    pageStr += " (SELECT ROW_NUMBER() OVER ( ORDER BY id desc ) AS rownumber,*  from Sys_ServiceOrder" + whereStr;
                    pageStr += " ) A where rownumber >" + (entity.pageSize * (entity.pageIndex - 1));
                    List<Sys_ServiceOrder> orderList = db.Database.SqlQuery<Sys_ServiceOrder>(pageStr).ToList<Sys_ServiceOrder>();
                    List<OrderResult> resultOrderList = new List<OrderResult>();
                    foreach (Sys_ServiceOrder item in orderList)
                    {
                        OrderResult resultOrder = new OrderResult();
                        resultOrder.id = item.id;
                        resultOrder.orderNO = item.orderNO;
                        // orderState and totalPrice are read with .Value, so a NULL in either
                        // column throws and the whole page fails with 服务器错误.
                        resultOrder.orderState = item.orderState.Value;
                        // The state name is the OrderState member name for the stored number; a
                        // number with no matching member yields null.
                        resultOrder.orderStateName = Enum.GetName(typeof(OrderState), item.orderState);
                        resultOrder.totalPrice = item.totalPrice.Value;
                        // One extra query per order fetches its items joined to service name and
                        // picture, so a page of n orders costs n+2 queries.
                        string orderItemSql = "";
                        orderItemSql += "select i.*,i.id as orderItemId,s.serviceName,s.servicePic ";
                        orderItemSql += " from Sys_ServiceOrderItem i ";
                        orderItemSql += " inner join Sys_Service s on i.serviceId = s.id ";
                        orderItemSql += " where i.serviceOrderId=" + item.id;
                        List<OrderItem> orderItemList = db.Database.SqlQuery<OrderItem>(orderItemSql).ToList<OrderItem>();
                        resultOrder.orderItemList = orderItemList;
                        resultOrderList.Add(resultOrder);
                    }
                    // Counts with the same user and state filter, giving the total across all
                    // pages.
                    string sql = "SELECT COUNT(*) FROM [Sys_ServiceOrder] " + whereStr;
                    int total = db.Database.SqlQuery<int>(sql).FirstOrDefault<int>();
                    model.total = total;
                    model.orderList = resultOrderList;
                    result.body = model;
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }

        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultData CancelOrder(QueryUserIdId entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);//当前用户
                if (userInfo != null)
                {
                    int orderState = (int)OrderState.待接受;
                    // Only the owner's order still in 待接受 can be cancelled. A missing, foreign or
                    // already advanced order falls to the else branch.
                    Sys_ServiceOrder model = db.Sys_ServiceOrder.FirstOrDefault(o => o.id == entity.id && o.userId == entity.userId && o.orderState == orderState); //通过id找到要修改的
                    if (model != null)
                    {
                        // Sets 已取消 and stamps cancelDateTime as local-time text.
                        model.orderState = (int)OrderState.已取消;
                        model.cancelDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        // A false Update result is reported as 订单更新失败.
                        bool flag = orderBaseDao.Update(model);
                        if (!flag)
                        {
                            statusCode = (int)StatusCodeEnum.订单更新失败;
                            info = StatusCodeEnum.订单更新失败.GetEnumText();
                        }
                    }
                    else
                    {
                        // Not found, not owned or wrong state all report 订单更新失败 here, whereas
                        // DaoDianOrder reports 订单不存在 for the same lookup miss.
                        statusCode = (int)StatusCodeEnum.订单更新失败;
                        info = StatusCodeEnum.订单更新失败.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        /// <summary>
        /// 到店
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultData DaoDianOrder(QueryUserIdId entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);//当前用户
                if (userInfo != null)
                {
                    int orderState = (int)OrderState.待接受;
                    // Same owner-and-待接受 lookup as CancelOrder, so an order can go either to 已取消
                    // or to 服务中, never both.
                    Sys_ServiceOrder model = db.Sys_ServiceOrder.FirstOrDefault(o => o.id == entity.id && o.userId == entity.userId && o.orderState == orderState); //通过id找到要修改的
                    if (model != null)
                    {
                        // Moves the order to 服务中 and records shopDateTime.
                        model.orderState = (int)OrderState.服务中;
                        model.shopDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        bool flag = orderBaseDao.Update(model);
                        if (!flag)
                        {
                            statusCode = (int)StatusCodeEnum.订单更新失败;
                            info = StatusCodeEnum.订单更新失败.GetEnumText();
                        }
                    }
                    else
                    {
                        // Covers a missing order, another user's order, or one not in 待接受.
                        statusCode = (int)StatusCodeEnum.订单不存在;
                        info = StatusCodeEnum.订单不存在.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        /// <summary>
        /// 取货
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultData PickUpOrder(EvaluateQuer entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);//当前用户
                if (userInfo != null)
                {
                    // Pickup is accepted only from 待洗护.
                    int orderState = (int)OrderState.待洗护;
                    Sys_ServiceOrder model = db.Sys_ServiceOrder.FirstOrDefault(o => o.id == entity.id && o.userId == entity.userId && o.orderState == orderState); //通过id找到要修改的
                    if (model != null)
                    {
                        // Pickup also stores the request's score and evaluation text, which
                        // EvaluateOrder can overwrite afterwards.
                        model.score = entity.score;
                        model.evaluationContent = entity.evaluationContent;
                        model.pickUpDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        model.orderState = (int)OrderState.已取货;
                        // The Update result is not inspected here, so the reply reflects only
                        // whether the order was found.
                        orderBaseDao.Update(model);
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.订单不可取货;
                        info = StatusCodeEnum.订单不可取货.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        /// <summary>
        /// 评价订单
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultData EvaluateOrder(EvaluateQuer entity)
        {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);//当前用户
                if (userInfo != null)
                {
                    int orderState = (int)OrderState.已取货;
                    // Evaluation requires 已取货, so it can only follow PickUpOrder.
                    Sys_ServiceOrder model = db.Sys_ServiceOrder.FirstOrDefault(o => o.id == entity.id && o.userId == entity.userId && o.orderState == orderState); //通过id找到要修改的
                    if (model != null)
                    {
                        model.score = entity.score;
                        model.evaluationContent = entity.evaluationContent;
                        model.evaluateDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        // Reaching 已完成 is what makes this score count in the shop average computed
                        // by GetXHShopById.
                        model.orderState = (int)OrderState.已完成;
                        // As in PickUpOrder, the Update result does not affect the returned
                        // status.
                        orderBaseDao.Update(model);
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.订单不可评价;
                        info = StatusCodeEnum.订单不可评价.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        /// <summary>
        /// 获取订单详情
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public ResultObj<OrderDetailResult> GetOrderDetailById(QueryUserIdId entity)
        {
            //获取某条订单详情
            ResultObj<OrderDetailResult> result = new ResultObj<OrderDetailResult>();
            int statusCode = (int)StatusCodeEnum.请求成功;
            string info = StatusCodeEnum.请求成功.GetEnumText();
            try
            {
                User_Users userInfo = db.User_Users.FirstOrDefault(u => u.id == entity.userId);  //当前用户
                if (userInfo != null)
                {
                    OrderDetailResult orderDetailResult = new OrderDetailResult(); //订单详情
                    // The order is loaded by id alone; ownership is checked on the result.
                    string orderSql = "select * from Sys_ServiceOrder where id=" + entity.id;
                    orderDetailResult = db.Database.SqlQuery<OrderDetailResult>(orderSql).FirstOrDefault<OrderDetailResult>();
                    // An order belonging to someone else is reported as 订单不存在, the same as one
                    // that does not exist.
                    if (orderDetailResult != null && orderDetailResult.userId == entity.userId) //只能查看自己的订单
                    {
                        string orderItemSql = "";
                        orderItemSql += "select i.*,i.id as orderItemId,s.serviceName,s.servicePic ";
                        orderItemSql += " from Sys_ServiceOrderItem i ";
                        orderItemSql += " inner join Sys_Service s on i.serviceId = s.id ";
                        orderItemSql += " where i.serviceOrderId=" + entity.id;
                        List<OrderItem> orderItemList = db.Database.SqlQuery<OrderItem>(orderItemSql).ToList<OrderItem>();
                        orderDetailResult.orderItemList = orderItemList;
                        // Attaches the shop the order was placed with; it is null if that shop row
                        // no longer exists.
                        Sys_Shop shopInfo = db.Sys_Shop.FirstOrDefault(s => s.id == orderDetailResult.shopId);
                        orderDetailResult.shop = shopInfo;
                        result.body = orderDetailResult;
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.订单不存在;
                        info = StatusCodeEnum.订单不存在.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.账户信息异常;
                    info = StatusCodeEnum.账户信息异常.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.服务器错误;
                info = StatusCodeEnum.服务器错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }
            return result;
        }
        #endregion
    }
}

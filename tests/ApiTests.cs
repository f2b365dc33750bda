/*
 * Integration tests drive the mini-program Web API through site.Api and site.Http, seed rows with
 * static helpers over Site.Insert and Site.Sql, and check both the JSON answers and the database
 * rows that follow. Seeded names come from Site.Unique, and region tests use a fresh province or
 * random coordinates, so assertions can demand exact lists even where other rows already exist.
 * Several tests set sort above the table's current maximum so their rows lead any descending sort.
 * The signed-request test runs the filters in-process instead: Signed builds its own HttpServer
 * and HttpContext.Current, and Sign computes the matching MD5 signature.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Hosting;
using System.Web.Http.Filters;
using Newtonsoft.Json.Linq;
using quaveria.Filters;
using Xunit;

namespace quaveria.Tests
{
    /// <summary>Signed-request filters are tried on this controller in-process.</summary>
    public class SignedController : ApiController
    {
        [HttpGet]
        public string Ping() { return "pong"; }

        /// <summary>
        /// The JObject parameter makes Web API read and bind the JSON body before action filters
        /// run, so a filter that checks the body must still find the whole posted text.
        /// </summary>
        [HttpPost]
        public string Pong(JObject body) { return "pong"; }
    }

    /// <summary>A POST whose body the hosted site hands to Web API through Request.InputStream.</summary>
    public class PostedRequest : SimpleWorkerRequest
    {
        /// <summary>
        /// UTF-8 bytes of the posted text; their count, not the string's length, is the
        /// Content-Length, so {"userId":1} gives 12.
        /// </summary>
        readonly byte[] body;
        /// <summary>
        /// Page api/Signed/Pong with an empty query; the response output goes to a throwaway
        /// StringWriter.
        /// </summary>
        public PostedRequest(string body) : base("api/Signed/Pong", "", new StringWriter()) { this.body = Encoding.UTF8.GetBytes(body); }
        public override string GetHttpVerbName() { return "POST"; }
        /// <summary>
        /// Only Content-Length is overridden; every other known header falls back to
        /// SimpleWorkerRequest.
        /// </summary>
        public override string GetKnownRequestHeader(int index) { return index == HeaderContentLength ? body.Length.ToString() : base.GetKnownRequestHeader(index); }
        /// <summary>
        /// Handing over the whole body as preloaded, with IsEntireEntityBodyIsPreloaded true, lets
        /// HttpRequest.InputStream be served from these bytes without reading more from the worker
        /// request.
        /// </summary>
        public override byte[] GetPreloadedEntityBody() { return body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
    }

    /// <summary>Mini-program Web API (/api/{controller}/{action}) against the running site and its database.</summary>
    public class ApiTests
    {
        readonly Site site = new Site();
        /// <summary>
        /// Every seeded insDateTime uses this one value, so rows seeded by a test never differ by
        /// time.
        /// </summary>
        const string Now = "2024-01-01 00:00:00";

        static int MaxSort(string table)
        {
            // ISNULL turns an empty table's NULL maximum into 0, so the first seeded row then gets
            // sort 1; the table name is pasted into the SQL, and only constant table names are
            // passed.
            return Convert.ToInt32(Site.Sql("SELECT ISNULL(MAX(sort),0) FROM " + table));
        }

        static int Count(string sql, params object[] nameValues)
        {
            // Converts the first value of the query to int, so it also reads single values such as
            // num; parameters are given as alternating name and value.
            return Convert.ToInt32(Site.Sql(sql, nameValues));
        }

        static int NewUser()
        {
            // Each user gets a Site.Unique name and openId; the phone is the same for all.
            return Site.Insert("User_Users", new { name = Site.Unique("用户"), phone = "13800000000", openId = Site.Unique("openid") });
        }

        static int NewShop(string shopName, string prov = "江苏省", string city = "南通市", string area = "崇川区",
            double lng = 120.9, double lat = 32.0, int isView = 1, string phone = "13900000000")
        {
            // isDelete 2, isView 1 and isService 1 are the values the listed-shop count in the
            // distance test filters on. Coordinates are written with the invariant culture, so
            // 120.9 is stored as "120.9" whatever the machine's culture.
            return Site.Insert("Sys_Shop", new { shopName, phone, prov, city, area, isView, isService = 1, isDelete = 2, insDateTime = Now, sort = 0,
                longitude = lng.ToString(CultureInfo.InvariantCulture), latitude = lat.ToString(CultureInfo.InvariantCulture) });
        }

        /// <summary>A visible service type sorted before every other.</summary>
        static int NewServiceType()
        {
            return Site.Insert("Sys_ServiceType", new { serviceTypeName = Site.Unique("类型"), isView = 1, isDelete = 2, sort = MaxSort("Sys_ServiceType") + 1 });
        }

        static int NewService(int serviceTypeId, decimal servicePrice, int sort = 0)
        {
            // Services are on shelf (isShelves 1, isDelete 2) with the given sort; callers pass
            // distinct sorts where the order of services is asserted.
            return Site.Insert("Sys_Service", new { serviceTypeId, serviceName = Site.Unique("服务"), servicePrice, sort, isShelves = 1, isDelete = 2,
                servicePic = "/upload/s.jpg", insDateTime = Now });
        }

        static int NewOrder(int userId, int shopId, int orderState, int score = 0)
        {
            // totalPrice is always 20, and score is written directly, so tests can seed rated
            // orders without going through EvaluateOrder.
            return Site.Insert("Sys_ServiceOrder", new { orderNO = Site.Unique("NO"), userId, shopId, orderState, score, totalPrice = 20m, insDateTime = Now });
        }

        static int[] Ids(JToken list)
        {
            // Reads each element's id as int in list order, so tests compare order as well as
            // membership.
            return list.Select(x => (int)x["id"]).ToArray();
        }

        [Fact]
        public void HomeListsInvestmentsAndShopsOfTheRegion()
        {
            string investment = Site.Unique("招商");
            Site.Insert("Sys_Investment", new { name = investment, phone = "1", prov = "江苏省", city = "南通市", area = "崇川区" });
            // Both shops share the default region; the one with isView 2 must be left out of
            // shopList.
            int shop = NewShop(Site.Unique("店")), hidden = NewShop(Site.Unique("店"), isView: 2);
            var home = site.Api("Index/GetIndex", new { });
            Assert.Equal(200, (int)home["statusCode"]);
            // GetIndex is expected to return the lowest-id Sys_Index row.
            Assert.Equal(Convert.ToInt32(Site.Sql("SELECT TOP 1 id FROM Sys_Index ORDER BY id")), (int)home["body"]["index"]["id"]);
            Assert.Contains(home["body"]["investmentList"], i => (string)i["name"] == investment);
            Assert.Contains(shop, Ids(home["body"]["shopList"]));
            Assert.DoesNotContain(hidden, Ids(home["body"]["shopList"]));

            // A fresh province means only the rows made below can match the region query, so exact
            // one-element lists can be asserted even though the investment name is reused.
            string prov = Site.Unique("省");
            int regionInvestment = Site.Insert("Sys_Investment", new { name = investment, phone = "1", prov, city = "市", area = "区" });
            int regionShop = NewShop(Site.Unique("店"), prov, "市", "区");
            var region = site.Api("Index/GetInvestmentAndShop", new { prov, city = "市", area = "区" })["body"];
            Assert.Equal(new[] { regionInvestment }, Ids(region["investmentList"]));
            Assert.Equal(new[] { regionShop }, Ids(region["shopList"]));

            Assert.Equal(prov, (string)site.Api("Index/GetShopById", new { id = regionShop })["body"]["prov"]);
        }

        [Fact]
        public void ApplicationsAreStoredForKnownUsersOnly()
        {
            int user = NewUser();
            string name = Site.Unique("申请人");
            // One form covers the fields of all three actions; ids is checked only in Sys_HFApply,
            // where it must be stored as hfsiIds.
            var form = new { userId = user, name, phone = "13700000000", prov = "江苏省", city = "南通市", area = "崇川区", address = "人民路1号",
                content = "很好", ids = "1,2" };
            foreach (string action in new[] { "Index/JoinApply", "Index/AddFeedBack", "HS/HFApply" })
            {
                Assert.Equal(200, (int)site.Api(action, form)["statusCode"]);
                // userId -1 matches no user, so each action must answer 2001 and store nothing;
                // that is why each table below holds exactly one row with this name.
                Assert.Equal(2001, (int)site.Api(action, new { userId = -1, name })["statusCode"]);
            }
            // The N'' literals keep the Chinese text intact when compared in SQL Server.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Sys_JoinApply WHERE userId=@u AND name=@n AND address=N'人民路1号'", "@u", user, "@n", name));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Sys_FeedBack WHERE userId=@u AND name=@n AND content=N'很好'", "@u", user, "@n", name));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Sys_HFApply WHERE userId=@u AND name=@n AND hfsiIds='1,2'", "@u", user, "@n", name));
        }

        [Fact]
        public void CultureAndVisibleServiceItemsBySortDescending()
        {
            var culture = site.Api("HS/GetHS", new { });
            Assert.Equal(Convert.ToInt32(Site.Sql("SELECT TOP 1 id FROM Sys_HSCulture ORDER BY id")), (int)culture["body"]["id"]);

            // Starting above the current maximum keeps these rows ahead of all existing ones: with
            // a maximum of 7, low gets 8, high 9 and hidden 10.
            int sort = MaxSort("Sys_HFServiceItem");
            string low = Site.Unique("项目"), high = Site.Unique("项目"), hidden = Site.Unique("项目"), unsorted = Site.Unique("项目");
            Site.Insert("Sys_HFServiceItem", new { name = unsorted, isView = 1, isDelete = 2, sort = (int?)null });
            Site.Insert("Sys_HFServiceItem", new { name = low, isView = 1, isDelete = 2, sort = sort + 1 });
            Site.Insert("Sys_HFServiceItem", new { name = high, isView = 1, isDelete = 2, sort = sort + 2 });
            // hidden has the highest sort but isView 2, so it must be missing rather than first.
            Site.Insert("Sys_HFServiceItem", new { name = hidden, isView = 2, isDelete = 2, sort = sort + 3 });
            var names = site.Api("HS/GetHSServiceItem", new { })["body"].Select(i => (string)i["name"]).ToList();
            Assert.Equal(new[] { high, low }, names.Take(2));
            Assert.True(names.IndexOf(unsorted) > names.IndexOf(low));   // SQL Server sorts NULL lowest
            Assert.DoesNotContain(hidden, names);
        }

        [Fact]
        public void BrandGoodsTreeAndGoodsPages()
        {
            // GetBrandPromotion must return the title of the lowest-id Sys_BrandPromotion row.
            Assert.Equal((string)Site.Sql("SELECT TOP 1 title FROM Sys_BrandPromotion ORDER BY id"),
                (string)site.Api("HuanXin/GetBrandPromotion", new { })["body"]["title"]);

            // Parent and child type share one sort above the maximum, so the new parent is
            // expected to lead typeList with the child first under it.
            int sort = MaxSort("Sys_GoodsType") + 1;
            int type = Site.Insert("Sys_GoodsType", new { goodsTypeName = Site.Unique("类"), pId = 0, goodsTypeLevel = 1, isView = 1, isDelete = 2, sort });
            int sub = Site.Insert("Sys_GoodsType", new { goodsTypeName = Site.Unique("子类"), pId = type, goodsTypeLevel = 2, isView = 1, isDelete = 2, sort });
            // sort 1..5: by sort descending the rows are goods[4], goods[3], ..., goods[0]
            int[] goods = Enumerable.Range(1, 5).Select(i => Site.Insert("Goods_Goods", new { typeId = type, subTypeId = sub,
                goodsName = Site.Unique("商品"), goodsPrice = 9.9m, sort = i, isShelves = 1, isDelete = 2, insDateTime = Now })).ToArray();

            // With no type given, the test expects typeList to open with the new type and
            // goodsResult to hold exactly its five goods, total 5, by sort descending.
            var first = site.Api("HuanXin/GetGoods", new { pageIndex = 1, pageSize = 10 })["body"];
            Assert.Equal(type, (int)first["typeList"][0]["id"]);
            Assert.Equal(sub, (int)first["typeList"][0]["subGoodsTypeList"][0]["id"]);
            Assert.Equal(goods.Reverse(), Ids(first["goodsResult"]["goodsList"]));
            Assert.Equal(5, (int)first["goodsResult"]["total"]);
            // gyjPic must carry the lowest-id Sys_BaseSet row, checked through jijunPic.
            Assert.Equal((string)Site.Sql("SELECT TOP 1 jijunPic FROM Sys_BaseSet ORDER BY id"), (string)first["goodsResult"]["gyjPic"]["jijunPic"]);

            // Page 2 of size 2 skips the first two by sort descending, goods[4] and goods[3], and
            // takes goods[2] and goods[1]; total still counts all five.
            var page2 = site.Api("HuanXin/GetGoodsBySubTypeId", new { subTypeId = sub, pageIndex = 2, pageSize = 2 })["body"];
            Assert.Equal(new[] { goods[2], goods[1] }, Ids(page2["goodsList"]));
            Assert.Equal(5, (int)page2["total"]);

            Assert.Equal(goods[0], (int)site.Api("HuanXin/GetGoodsById", new { id = goods[0] })["body"]["id"]);
        }

        [Fact]
        public void ShopsByDistanceShopPageAndServicesOfAType()
        {
            var random = new Random();
            // Random coordinates between 100 and 101 E and 20 and 21 N make it unlikely that
            // another shop sits at exactly this point, so near is expected first at distance 0.
            double lng = 100 + random.NextDouble(), lat = 20 + random.NextDouble();
            // far lies 0.1 degree of longitude east: about 11.1 km times the cosine of 20 to 21
            // degrees, roughly 10.4 km, hence the 10 to 11 km range asserted below.
            int far = NewShop(Site.Unique("远店"), lng: lng + 0.1, lat: lat), near = NewShop(Site.Unique("近店"), lng: lng, lat: lat);
            // The invariant culture keeps the decimal point, giving a pair such as "100.5,20.3".
            string lnglat = lng.ToString(CultureInfo.InvariantCulture) + "," + lat.ToString(CultureInfo.InvariantCulture);
            // shops without coordinates have no distance (SQL Server sorts those first): the nearest located shop leads
            var byDistance = site.Api("XiHu/GetShopListBylnglat", new { lnglat, pageIndex = 1, pageSize = 1000 })["body"]["shopList"]
                .Where(s => s["distance_km"].Type != JTokenType.Null).ToList();
            Assert.Equal(near, (int)byDistance[0]["id"]);
            Assert.Equal(0.0, (double)byDistance[0]["distance_km"]);
            Assert.InRange((double)byDistance.Single(s => (int)s["id"] == far)["distance_km"], 10.0, 11.0); // 0.1 degree east at 20-21 N
            // Without lnglat the listing must cover every shop with isDelete 2, isView 1 and
            // isService 1; pageSize 100000 fetches them in one page.
            int total = Count("SELECT COUNT(*) FROM Sys_Shop WHERE isDelete=2 AND isView=1 AND isService=1");
            var byId = site.Api("XiHu/GetShopListBylnglat", new { pageIndex = 1, pageSize = 100000 })["body"];
            Assert.Equal(total, (int)byId["total"]);
            // Without lnglat the shops must come ordered by id ascending.
            Assert.Equal(Ids(byId["shopList"]).OrderBy(i => i), Ids(byId["shopList"]));
            Assert.Contains(near, Ids(byId["shopList"]));

            int user = NewUser(), type = NewServiceType();
            // Sorts 1 and 2 let GetServiceByTypeId be checked for descending sort: second, then
            // service.
            int service = NewService(type, 15m, 1), second = NewService(type, 25m, 2);
            int cart = Site.Insert("Sys_ShoppingCart", new { userId = user, shopId = near, serviceId = service, serviceTypeId = type, num = 2, insDateTime = Now });
            // Two orders in state 5 with scores 4 and 5 and one in state 4 with score 1: the
            // expected 4.5 is (4 + 5) / 2, so only the state-5 orders count.
            NewOrder(user, near, 5, 4);
            NewOrder(user, near, 5, 5);
            NewOrder(user, near, 4, 1);
            var shop = site.Api("XiHu/GetXHShopById", new { shopId = near, userId = user })["body"];
            Assert.Equal(4.5m, (decimal)shop["score"]);
            Assert.Equal(type, (int)shop["serviceTypeList"][0]["id"]);
            // serviceList is compared after sorting its ids, so only membership is checked there.
            Assert.Equal(new[] { service, second }, Ids(shop["serviceList"]).OrderBy(i => i));
            Assert.Equal(new[] { cart }, Ids(shop["shoppingCartList"]));
            // far has no orders and is expected to report a score of 5.
            Assert.Equal(5m, (decimal)site.Api("XiHu/GetXHShopById", new { shopId = far, userId = user })["body"]["score"]);

            Assert.Equal(new[] { second, service }, Ids(site.Api("XiHu/GetServiceByTypeId", new { userId = user, id = type })["body"]));
        }

        [Fact]
        public void CartAddsEditsDeletesAndClears()
        {
            int user = NewUser(), shop = NewShop(Site.Unique("店")), type = NewServiceType();
            int service = NewService(type, 10m), other = NewService(type, 20m);
            var line = new { userId = user, shopId = shop, serviceId = service, num = 1 };
            Assert.Equal(200, (int)site.Api("XiHu/AddShoppingCart", line)["statusCode"]);
            // Adding the same service again is expected to raise num on the existing line to 2,
            // not add a second line.
            site.Api("XiHu/AddShoppingCart", line);
            site.Api("XiHu/AddShoppingCart", new { userId = user, shopId = shop, serviceId = other, num = 1 });
            var cart = site.Api("XiHu/GetShoppingCartByShopIdAndUserId", new { userId = user, shopId = shop })["body"];
            Assert.Equal(new[] { service, other }, cart.Select(c => (int)c["serviceId"]).OrderBy(i => i));
            var first = cart.Single(c => (int)c["serviceId"] == service);
            Assert.Equal(2, (int)first["num"]);
            // servicePrice comes from the Sys_Service row, 10 here.
            Assert.Equal(10m, (decimal)first["servicePrice"]);

            int firstId = (int)first["id"], otherId = (int)cart.Single(c => (int)c["serviceId"] == other)["id"];
            Assert.Equal(200, (int)site.Api("XiHu/EditDelShoppingCart", new { userId = user, id = firstId, num = 5 })["statusCode"]);
            // Count reads the stored num value itself here.
            Assert.Equal(5, Count("SELECT num FROM Sys_ShoppingCart WHERE id=@id", "@id", firstId));
            int stranger = NewUser();   // another user's cart line is neither changed nor deleted
            // num 9 tries an edit and num 0 a delete; both must answer 3003 and leave num at 5.
            Assert.Equal(3003, (int)site.Api("XiHu/EditDelShoppingCart", new { userId = stranger, id = firstId, num = 9 })["statusCode"]);
            Assert.Equal(3003, (int)site.Api("XiHu/EditDelShoppingCart", new { userId = stranger, id = firstId, num = 0 })["statusCode"]);
            Assert.Equal(5, Count("SELECT num FROM Sys_ShoppingCart WHERE id=@id", "@id", firstId));
            // num 0 from the owner deletes the line.
            Assert.Equal(200, (int)site.Api("XiHu/EditDelShoppingCart", new { userId = user, id = otherId, num = 0 })["statusCode"]);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM Sys_ShoppingCart WHERE id=@id", "@id", otherId));

            Assert.Equal(200, (int)site.Api("XiHu/ClearShoppingCart", new { userId = user, shopId = shop })["statusCode"]);
            // The check is by user alone, so ClearShoppingCart must leave no line of this user,
            // and this user has lines only at this shop.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM Sys_ShoppingCart WHERE userId=@u", "@u", user));
        }

        [Fact]
        public void CheckoutCreatesTheOrderAndNotifiesShopAndUser()
        {
            string openId = Site.Unique("openid"), shopPhone = Site.Unique("139");
            // The user starts with this name and phone; SettlementRange must echo them, and
            // CreateOrderRange must overwrite them.
            int user = Site.Insert("User_Users", new { name = "旧名", phone = "13000000000", openId });
            int shop = NewShop(Site.Unique("店"), phone: shopPhone), type = NewServiceType();
            int service = NewService(type, 12.5m), other = NewService(type, 30m);
            int cart1 = Site.Insert("Sys_ShoppingCart", new { userId = user, shopId = shop, serviceId = service, serviceTypeId = type, num = 2, insDateTime = Now });
            int cart2 = Site.Insert("Sys_ShoppingCart", new { userId = user, shopId = shop, serviceId = other, serviceTypeId = type, num = 1, insDateTime = Now });
            // Cart ids are passed as one comma-separated string.
            string ids = cart1 + "," + cart2;

            var settlement = site.Api("XiHu/SettlementRange", new { userId = user, shopId = shop, shoppingCartIds = ids })["body"];
            // Prices are matched after ordering by cart id, so cart1 with 12.5 comes before cart2
            // with 30.
            Assert.Equal(new[] { 12.5m, 30m }, settlement["settlementList"].OrderBy(s => (int)s["shoppingCartId"]).Select(s => (decimal)s["servicePrice"]));
            Assert.Equal(shop, (int)settlement["shop"]["id"]);
            Assert.Equal("旧名", (string)settlement["name"]);
            Assert.Equal("13000000000", (string)settlement["phone"]);

            string name = Site.Unique("新名");
            var created = site.Api("XiHu/CreateOrderRange", new { userId = user, shopId = shop, shoppingCartIds = ids, name, phone = "13111111111", remark = "轻洗" });
            Assert.Equal(200, (int)created["statusCode"]);
            // totalPrice 55 is 12.5 × 2 + 30 × 1; the new order must be in state 1 and carry the
            // name given at checkout.
            int order = Convert.ToInt32(Site.Sql("SELECT id FROM Sys_ServiceOrder WHERE userId=@u AND totalPrice=55 AND orderState=1 AND name=@n", "@u", user, "@n", name));
            Assert.Equal(2, Count("SELECT COUNT(*) FROM Sys_ServiceOrderItem WHERE serviceOrderId=@o AND shopId=@s", "@o", order, "@s", shop));
            // Checkout must delete the cart lines it turned into order items.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM Sys_ShoppingCart WHERE userId=@u", "@u", user));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM User_Users WHERE id=@u AND name=@n AND phone='13111111111'", "@u", user, "@n", name));

            // The JSON array read from port 8091 lists requests recorded there; the shop's phone
            // must reach /sms and the user's openId the template-message send with a non-empty
            // access_token.
            var received = JArray.Parse(site.Http.GetStringAsync("http://127.0.0.1:8091/received").Result);
            Assert.Contains(received, r => (string)r["path"] == "/sms" && ((string)r["body"]).Contains(shopPhone));
            Assert.Contains(received, r => (string)r["path"] == "/cgi-bin/message/template/send" && ((string)r["body"]).Contains(openId)
                && (string)r["query"]["access_token"] != "");
        }

        [Fact]
        public void OrdersListDetailAndStateChanges()
        {
            int user = NewUser(), shop = NewShop(Site.Unique("店")), service = NewService(NewServiceType(), 20m);
            // Both orders start in state 1; order is inserted last and gets the only item row.
            int cancelled = NewOrder(user, shop, 1), order = NewOrder(user, shop, 1);
            Site.Insert("Sys_ServiceOrderItem", new { serviceOrderId = order, userId = user, shopId = shop, serviceId = service, num = 1, servicePrice = 20m });

            // orderState 0 lists orders of every state: total counts both, and the single row of
            // page size 1 is expected to be order, the later one.
            var all = site.Api("XiHu/GetOrderListByState", new { userId = user, orderState = 0, pageIndex = 1, pageSize = 1 })["body"];
            Assert.Equal(2, (int)all["total"]);
            Assert.Equal(new[] { order }, Ids(all["orderList"]));
            Assert.Equal("待接受", (string)all["orderList"][0]["orderStateName"]);
            Assert.Equal(service, (int)all["orderList"][0]["orderItemList"][0]["serviceId"]);
            var detail = site.Api("XiHu/GetOrderDetailById", new { userId = user, id = order })["body"];
            Assert.Equal(shop, (int)detail["shop"]["id"]);
            Assert.Single(detail["orderItemList"]);

            // another user's order is neither shown nor changed: the owner's steps below still find it as it was
            var theirs = new { userId = NewUser(), id = order, score = 1, evaluationContent = "脏" };
            Assert.Equal(2007, (int)site.Api("XiHu/GetOrderDetailById", theirs)["statusCode"]);
            Assert.Equal(3006, (int)site.Api("XiHu/CancelOrder", theirs)["statusCode"]);
            Assert.Equal(2007, (int)site.Api("XiHu/DaoDianOrder", theirs)["statusCode"]);

            var ask = new { userId = user, id = order, score = 4, evaluationContent = "干净" };
            // Trace for the owner: PickUpOrder is refused with 2008 while the order is in state 1;
            // DaoDianOrder succeeds once and is refused with 2007 on repeat; after that
            // CancelOrder (3006) and EvaluateOrder (2009) are refused too.
            Assert.Equal(2008, (int)site.Api("XiHu/PickUpOrder", ask)["statusCode"]);
            Assert.Equal(200, (int)site.Api("XiHu/DaoDianOrder", ask)["statusCode"]);
            Assert.Equal(2007, (int)site.Api("XiHu/DaoDianOrder", ask)["statusCode"]);
            Assert.Equal(3006, (int)site.Api("XiHu/CancelOrder", ask)["statusCode"]);
            Assert.Equal(2009, (int)site.Api("XiHu/EvaluateOrder", ask)["statusCode"]);
            Site.Sql("UPDATE Sys_ServiceOrder SET orderState=3 WHERE id=@id", "@id", order); // the back office ends the service
            Assert.Equal(2008, (int)site.Api("XiHu/PickUpOrder", theirs)["statusCode"]);
            // Only once the row is at state 3 does PickUpOrder succeed, followed by EvaluateOrder,
            // which must store score 4 and the text and leave the order in state 5; the other user
            // is refused at each step.
            Assert.Equal(200, (int)site.Api("XiHu/PickUpOrder", ask)["statusCode"]);
            Assert.Equal(2009, (int)site.Api("XiHu/EvaluateOrder", theirs)["statusCode"]);
            Assert.Equal(200, (int)site.Api("XiHu/EvaluateOrder", ask)["statusCode"]);
            // cancelled, still in state 1, can be cancelled and must end in state 6.
            Assert.Equal(200, (int)site.Api("XiHu/CancelOrder", new { userId = user, id = cancelled })["statusCode"]);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Sys_ServiceOrder WHERE id=@id AND orderState=5 AND score=4 AND evaluationContent=N'干净'", "@id", order));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Sys_ServiceOrder WHERE id=@id AND orderState=6", "@id", cancelled));

            // Filtering by state 5 must return only the evaluated order.
            var finished = site.Api("XiHu/GetOrderListByState", new { userId = user, orderState = 5, pageIndex = 1, pageSize = 10 })["body"];
            Assert.Equal(new[] { order }, Ids(finished["orderList"]));
            Assert.Equal("已完成", (string)finished["orderList"][0]["orderStateName"]);
        }

        [Fact]
        public void CorsHeadersAndPreflight()
        {
            // A cross-origin POST must come back with Access-Control-Allow-Origin "*".
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/HS/GetHS") { Content = new StringContent("{}", Encoding.UTF8, "application/json") };
            request.Headers.Add("Origin", "http://app.example");
            var response = site.Http.SendAsync(request).Result;
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());

            // The preflight OPTIONS names POST and content-type; it must get 200, the same origin
            // header, and POST among the allowed methods.
            var preflight = new HttpRequestMessage(HttpMethod.Options, "/api/HS/GetHS");
            preflight.Headers.Add("Origin", "http://app.example");
            preflight.Headers.Add("Access-Control-Request-Method", "POST");
            preflight.Headers.Add("Access-Control-Request-Headers", "content-type");
            response = site.Http.SendAsync(preflight).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Contains("POST", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
        }

        /// <summary>GET /api/Signed/Ping?b=2&amp;a=1, or with a posted body send it to /api/Signed/Pong from Request.InputStream as the site does,
        /// through Web API with the filter; the answer's statusCode, or 200 when the action ran.</summary>
        static int Signed(IActionFilter filter, string staffId, long timestamp, string nonce, string signature, string posted = null)
        {
            // A fresh configuration per call holds only the api route and the one filter under
            // test, so no other filter takes part.
            var config = new HttpConfiguration();
            config.Routes.MapHttpRoute("api", "api/{controller}/{action}");
            config.Filters.Add(filter);
            // HttpContext.Current is set to match the message sent below: a GET request carrying
            // the query b=2&a=1, or a PostedRequest whose InputStream holds the body.
            HttpContext.Current = posted == null
                ? new HttpContext(new HttpRequest("", "http://localhost/api/Signed/Ping?b=2&a=1", "b=2&a=1"), new HttpResponse(new StringWriter()))
                : new HttpContext(new PostedRequest(posted));
            using (var server = new HttpServer(config))
            using (var client = new HttpClient(server))
            {
                // The POST content is read from that same Request.InputStream, as on the hosted
                // site.
                var request = posted == null ? new HttpRequestMessage(HttpMethod.Get, "http://localhost/api/Signed/Ping?b=2&a=1")
                    : new HttpRequestMessage(HttpMethod.Post, "http://localhost/api/Signed/Pong") { Content = new StreamContent(HttpContext.Current.Request.InputStream) };
                // The JSON content type lets the formatter bind the body to Pong's JObject
                // parameter.
                if (posted != null) request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                // Headers carry staffid, timestamp and nonce; signature is left out when null,
                // which is how the unsigned case is sent.
                request.Headers.Add("staffid", staffId);
                request.Headers.Add("timestamp", timestamp.ToString());
                request.Headers.Add("nonce", nonce);
                if (signature != null) request.Headers.Add("signature", signature);
                string body = client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
                // The action's string comes back JSON-encoded as "pong" with quotes; any other
                // answer is parsed for its statusCode.
                return body == "\"pong\"" ? 200 : (int)JObject.Parse(body)["statusCode"];
            }
        }

        /// <summary>Upper-case hex MD5 of timestamp + nonce + staffId + signToken + the signed text ("a1b2", the sorted query, or the POST body).</summary>
        static string Sign(long timestamp, string nonce, string staffId, string signToken, string text = "a1b2")
        {
            // Example with the default text: timestamp 1000, nonce n, staff 7 and an empty token
            // hash "1000n7a1b2"; a1b2 is b=2&a=1 sorted by key, each key followed by its value.
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(timestamp + nonce + staffId + signToken + text))).Replace("-", "");
        }

        [Fact]
        public void SignedRequestFilters()
        {
            // Mono's System.Web reads appSettings (UrlExpireTime) from the hosted application's web.config:
            // let this domain stand for the site rooted at src/, as the web server's domain does.
            var domain = AppDomain.CurrentDomain;
            domain.SetData(".appVPath", "/");
            // The application path is src/ two levels above the test's base directory, ending in a
            // slash.
            domain.SetData(".appPath", Path.GetFullPath(Path.Combine(domain.BaseDirectory, "../../src")) + "/");
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");

            var pub = new ApiSecurityFilterPub();
            string staff = new Random().Next(100000, 999999).ToString(), nonce = Guid.NewGuid().ToString("N");
            // Unix time in milliseconds; stale is 301000 ms, that is 301 seconds, earlier.
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds, stale = now - 301000;
            // Without a signature header the filter must answer 1101.
            Assert.Equal(1101, Signed(pub, staff, now, nonce, null));
            // A correctly signed request with the stale timestamp must give 1102.
            Assert.Equal(1102, Signed(pub, staff, stale, nonce, Sign(stale, nonce, staff, "")));
            // A signature made with token x instead of the empty token must give 1105.
            Assert.Equal(1105, Signed(pub, staff, now, nonce, Sign(now, nonce, staff, "x")));
            // ApiSecurityFilterPub accepts a signature made with an empty sign token.
            Assert.Equal(200, Signed(pub, staff, now, nonce, Sign(now, nonce, staff, "")));
            // Resending the accepted nonce must be refused, with the same 1105 as a wrong
            // signature.
            Assert.Equal(1105, Signed(pub, staff, now, nonce, Sign(now, nonce, staff, "")));

            string other = Guid.NewGuid().ToString("N");
            // ApiSecurityFilter, with no Token cached for this staffId yet, must answer 1103.
            Assert.Equal(1103, Signed(new ApiSecurityFilter(), staff, now, other, Sign(now, other, staff, "")));

            // a POST body is bound to the action's parameter before the filter reads it: the signed text is still the whole body
            string body = "{\"userId\":1}";
            Assert.Equal(200, Signed(pub, staff, now, other, Sign(now, other, staff, "", body), body));
            string empty = Guid.NewGuid().ToString("N");
            // Signing an empty text for a non-empty body must fail with 1105, so the signature has
            // to cover the body.
            Assert.Equal(1105, Signed(pub, staff, now, empty, Sign(now, empty, staff, "", ""), body));
            var token = Guid.NewGuid();
            // With a Token cached under the staffId, ApiSecurityFilter accepts a signature made
            // with that token's SignToken in text form.
            HttpRuntime.Cache.Insert(staff, new Common.API.Token { SignToken = token });
            Assert.Equal(200, Signed(new ApiSecurityFilter(), staff, now, other, Sign(now, other, staff, token.ToString(), body), body));
        }
    }
}

/*
 * Exercises the back office's application and service-order pages over HTTP. Each test seeds rows
 * directly with Site.Insert, then drives the list handlers and the export postbacks through a Site
 * browser session. Results are checked in the handlers' JSON, in the exported sheet's text, or
 * with Site.Sql against the tables. List sorts every request by id descending, so assertions on
 * row positions read newest first. Tests filter on values from Site.Unique and assert exact
 * counts, which relies on those values matching only the rows the test itself inserted.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Xunit;

namespace quaveria.Tests
{
    /// <summary>Back office: feedback, wedding-room and join applications, service orders, and their Excel exports.</summary>
    public class BackOfficeApplicationsAndOrdersTests
    {
        /// <summary>
        /// Both are computed once from local time. Today fills the start and end filters and Now is
        /// the insDateTime of every seeded row, so seeded rows fall inside a Today-to-Today range.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");
        static readonly string Now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>The list script's getList request.</summary>
        static JObject List(Site site, string handler, params string[] filters)
        {
            // The sort pair is sent first and the caller's filters follow as alternating name and
            // value strings. For example, List(site, h, "name", "x") sends sortName=id,
            // sortOrder=desc and name=x. The cast expects a JSON object carrying total and rows.
            return (JObject)site.List(handler, new[] { "sortName", "id", "sortOrder", "desc" }.Concat(filters).ToArray());
        }

        /// <summary>Clicks the page's export button; asserts an .xlsx came back and returns the text of its cells.</summary>
        static string Export(Site site, string page, params string[] fields)
        {
            // The button's name and caption are appended after the caller's fields, so the
            // postback reads as a click on btnExcel with the filter boxes filled in.
            HttpResponseMessage response = site.PostBack(page, fields.Concat(new[] { "btnExcel", "导出Excel" }).ToArray());
            byte[] bytes = response.Content.ReadAsByteArrayAsync().Result;
            // These three checks establish that a real workbook came back: the xlsx media type,
            // the "PK" zip signature at the start of the bytes, and no HTML page text anywhere in
            // the body.
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(bytes, 0, 2));
            Assert.DoesNotContain("</html>", System.Text.Encoding.ASCII.GetString(bytes));
            var sheet = new XSSFWorkbook(new MemoryStream(bytes)).GetSheetAt(0);
            // Only the first sheet is read. Rows 0 to LastRowNum are walked and null rows, which
            // GetRow returns for empty rows, are skipped. Every cell's text is joined with "|", so
            // tests can search the whole sheet with Contains.
            return string.Join("|", Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).Where(r => r != null)
                .SelectMany(r => r.Cells).Select(c => c.StringCellValue));
        }

        /// <summary>A waiting order of 2 x 40.50 + 1 x 100.00; returns the order's and its items' ids.</summary>
        static int[] WaitingOrder()
        {
            // totalPrice 181 equals the sum of the two items inserted below: 2 × 40.50 = 81, plus
            // 1 × 100 = 100.
            int order = Site.Insert("Sys_ServiceOrder", new { orderNO = Site.Unique("SO"), userId = 1, shopId = 1, totalPrice = 181m, insDateTime = Now,
                orderState = (int)Common.Define.Configure.OrderState.Stay_Appointment });
            // Callers rely on this order: [0] is the order, [1] is the 2 × 40.50 item and [2] is
            // the 1 × 100 item.
            return new[] { order, Site.Insert("Sys_ServiceOrderItem", new { serviceOrderId = order, userId = 1, shopId = 1, serviceId = 1, num = 2, servicePrice = 40.5m }),
                Site.Insert("Sys_ServiceOrderItem", new { serviceOrderId = order, userId = 1, shopId = 1, serviceId = 1, num = 1, servicePrice = 100m }) };
        }

        /// <summary>
        /// Reads the stored totalPrice column rather than summing the items, so it shows whether
        /// the handler rewrote the order.
        /// </summary>
        static decimal Total(int order)
        {
            return (decimal)Site.Sql("SELECT totalPrice FROM Sys_ServiceOrder WHERE id = @id", "@id", order);
        }

        [Fact]
        public void OrderTotalFollowsAnItemsPriceEdit()
        {
            int[] ids = WaitingOrder();
            // The session is opened on this order's item list page before the handler is called.
            var site = Site.Browser("/admin/page/serviceOrder/orderItem_list.aspx?orderId=" + ids[0]);
            // Changing item [1]'s price to 50 must give 2 × 50 + 1 × 100 = 200, in place of the
            // seeded 181.
            Assert.Contains("\"statusCode\":200", site.Post("/admin/page/ashx/serviceOrder/orderItem.ashx", "act", "edit", "id", ids[1].ToString(), "servicePrice", "50"));
            Assert.Equal(200m, Total(ids[0]));
        }

        [Fact]
        public void DeletingAnOrdersLastItemLeavesATotalOfZero()
        {
            int[] ids = WaitingOrder();
            var site = Site.Browser("/admin/page/serviceOrder/orderItem_list.aspx?orderId=" + ids[0]);
            // Both items are deleted one at a time. With none left, the stored total must become
            // 0, not the 181 the order was seeded with.
            foreach (int item in ids.Skip(1))
                Assert.Contains("\"statusCode\":200", site.Post("/admin/page/ashx/serviceOrder/orderItem.ashx", "act", "del", "id", item.ToString()));
            Assert.Equal(0m, Total(ids[0]));
        }

        [Fact]
        public void ApplicationExportsKeepTheRegionFilter()
        {
            string name = Site.Unique("申请人");
            foreach (string table in new[] { "Sys_HFApply", "Sys_JoinApply" })
            {
                // Each table gets two rows with the same name prefix and province but a different
                // city and area, so only the region filter separates them.
                Site.Insert(table, new { userId = 1, name = name + "杭", prov = "浙江省", city = "杭州市", area = "西湖区", insDateTime = Now });
                Site.Insert(table, new { userId = 1, name = name + "宁", prov = "浙江省", city = "宁波市", area = "海曙区", insDateTime = Now });
            }
            foreach (string page in new[] { "/admin/page/hFApply/hFApply_list.aspx", "/admin/page/joinApply/joinApply_list.aspx" })
            {
                // The export form uses its own control names (txtName, ddlProv and so on), not the
                // list handler's. The Hangzhou row must appear and the Ningbo row must not.
                string sheet = Export(Site.Browser(page), page, "txtName", name, "ddlProv", "浙江省", "ddlCity", "杭州市", "ddlArea", "西湖区", "start", "", "end", "");
                Assert.Contains(name + "杭", sheet);
                Assert.DoesNotContain(name + "宁", sheet);
            }
        }

        [Fact]
        public void FeedbackListFiltersAndExports()
        {
            string name = Site.Unique("反馈人");
            Site.Insert("Sys_FeedBack", new { userId = 1, name, phone = "13800000001", content = name + "的建议", insDateTime = Now });
            var site = Site.Browser("/admin/page/feedBack/feedBack_list.aspx");

            // The today-to-today range finds the one row seeded with Now.
            var list = List(site, "/admin/page/ashx/feedBack/feedBack.ashx", "name", name, "start", Today, "end", Today);
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal(name + "的建议", (string)list["rows"][0]["content"]);
            // A range in 2000 must find nothing, which shows the date filter is applied and not
            // only the name filter.
            Assert.Equal(0, (int)List(site, "/admin/page/ashx/feedBack/feedBack.ashx", "name", name, "start", "2000-01-01", "end", "2000-01-31")["total"]);

            string sheet = Export(site, "/admin/page/feedBack/feedBack_list.aspx", "txtName", name, "start", Today, "end", Today);
            // The sheet must contain its title text as well as the data row.
            Assert.Contains("客户反馈数据", sheet);
            Assert.Contains(name + "的建议", sheet);
        }

        [Fact]
        public void WeddingRoomApplicationsShowServiceNamesAndExport()
        {
            string name = Site.Unique("婚房申请人");
            string item = Site.Unique("婚房布置");
            int itemId = Site.Insert("Sys_HFServiceItem", new { name = item, isView = 1, sort = 1, isDelete = 2 });
            // apply seeds one Jiangsu application with the given name and hfsiIds, a string of
            // service-item ids.
            Func<string, string, int> apply = (n, ids) => Site.Insert("Sys_HFApply", new { userId = 1, name = n, phone = "13800000002", prov = "江苏省",
                city = "南通市", area = "崇川区", address = "人民路1号", hfsiIds = ids, insDateTime = Now });
            apply(name, itemId.ToString());
            // name + "b" still matches the name filter, which the count of 2 below relies on. Its
            // empty hfsiIds covers an application with no services.
            apply(name + "b", "");
            var site = Site.Browser("/admin/page/hFApply/hFApply_list.aspx");

            var list = List(site, "/admin/page/ashx/hFApply/hFApply.ashx", "name", name, "prov", "江苏省", "city", "南通市", "area", "崇川区", "start", Today, "end", Today);
            Assert.Equal(2, (int)list["total"]);
            // With the descending id sort, rows[1] is the earlier insert, the one that carries
            // itemId, so its serviceNames must contain the item's name.
            Assert.Contains(item, (string)list["rows"][1]["serviceNames"]);
            // The same name with the wrong province must match nothing.
            Assert.Equal(0, (int)List(site, "/admin/page/ashx/hFApply/hFApply.ashx", "name", name, "prov", "浙江省", "city", "", "area", "", "start", "", "end", "")["total"]);

            string sheet = Export(site, "/admin/page/hFApply/hFApply_list.aspx", "txtName", name, "start", Today, "end", Today);
            Assert.Contains(name + "b", sheet);
            Assert.Contains(item, sheet);
        }

        [Fact]
        public void JoinApplicationsEditDeleteAndExport()
        {
            string name = Site.Unique("加盟人");
            Func<string, int> add = n => Site.Insert("Sys_JoinApply", new { userId = 1, name = n, phone = "13800000003", prov = "江苏省",
                city = "南通市", area = "崇川区", address = "加盟路2号", insDateTime = Now });
            // All four names share the prefix. kept survives to the end, single is removed by del,
            // and batch1 and batch2 are removed together by delRange.
            int kept = add(name), single = add(name + "b"), batch1 = add(name + "c"), batch2 = add(name + "d");
            var site = Site.Browser("/admin/page/joinApply/joinApply_list.aspx");
            const string handler = "/admin/page/ashx/joinApply/joinApply.ashx";

            Assert.Equal(4, (int)List(site, handler, "name", name, "prov", "江苏省", "city", "南通市", "area", "", "start", Today, "end", Today)["total"]);
            // Leaving out the region filters and end still finds all four rows.
            Assert.Equal(4, (int)List(site, handler, "name", name, "start", Today)["total"]);
            Assert.Contains(name + "b", Export(site, "/admin/page/joinApply/joinApply_list.aspx", "txtName", name, "start", Today, "end", Today));

            // The edit posts only name and phone. The new phone is then read back straight from
            // the table.
            site.Post(handler, "act", "edit", "id", kept.ToString(), "name", name, "phone", "13900000000");
            Assert.Equal("13900000000", Site.Sql("select phone from Sys_JoinApply where id=@id", "@id", kept));
            site.Post(handler, "act", "del", "id", single.ToString());
            // delRange takes the ids as one comma-separated data field.
            site.Post(handler, "act", "delRange", "data", batch1 + "," + batch2);
            var rows = List(site, handler, "name", name, "prov", "", "city", "", "area", "", "start", "", "end", "")["rows"];
            // After the three deletions, only kept remains among the rows with this name.
            Assert.Equal(new[] { kept }, rows.Select(r => (int)r["id"]).ToArray());
        }

        [Fact]
        public void ServiceOrdersByShopActionsItemsAndExport()
        {
            string shopName = Site.Unique("门店"), customer = Site.Unique("顾客"), orderNO = Site.Unique("SO");
            int shop = Site.Insert("Sys_Shop", new { shopName, isDelete = 2, isView = 1, isService = 1, sort = 1, insDateTime = Now });
            int otherShop = Site.Insert("Sys_Shop", new { shopName = shopName + "x", isDelete = 2, isView = 1, isService = 1, sort = 1, insDateTime = Now });
            // This login's name equals the shop's name. Signed in as it below, the manager sees
            // only that shop's orders.
            Site.Insert("Sys_Admin", new { adminName = shopName, password = Common.Define.EncryPassword.Encrypt("shop123"), roleId = 2 });
            int waiting = (int)Common.Define.Configure.OrderState.Stay_Appointment;
            Func<int, string, int> order = (s, no) => Site.Insert("Sys_ServiceOrder", new { orderNO = no, userId = 1, shopId = s, orderState = waiting,
                totalPrice = 30m, name = customer, phone = "13800000004", insDateTime = Now });
            // o1 and o2 belong to shop and o3 belongs to otherShop. All of them share the same
            // customer name.
            int o1 = order(shop, orderNO), o2 = order(shop, orderNO + "b"), o3 = order(otherShop, orderNO + "c");
            // This fourth order has no orderState. It still counts in the admin's total of 4 and
            // appears in the admin's export.
            Site.Insert("Sys_ServiceOrder", new { orderNO = orderNO + "d", userId = 1, shopId = otherShop, totalPrice = 30m, name = customer, insDateTime = Now });
            // This login's name matches no shop, and the test expects it to see no orders at all.
            string noShop = Site.Unique("店长");
            Site.Insert("Sys_Admin", new { adminName = noShop, password = Common.Define.EncryPassword.Encrypt("shop123"), roleId = 2 });
            string service = Site.Unique("洗护");
            int serviceId = Site.Insert("Sys_Service", new { serviceName = service, servicePrice = 30m, isShelves = 1, isDelete = 2, insDateTime = Now });
            Site.Insert("Sys_ServiceOrderItem", new { serviceOrderId = o1, userId = 1, shopId = shop, serviceId, num = 1, servicePrice = 30m });
            const string handler = "/admin/page/ashx/serviceOrder/serviceOrder.ashx", page = "/admin/page/serviceOrder/serviceOrder_list.aspx";
            // A shopId and orderState of "0" are sent with today's dates. The admin gets all four
            // of the customer's orders.
            string[] byCustomer = { "OrderNO", "", "name", customer, "shopId", "0", "orderState", "0", "start", Today, "end", Today };

            var admin = Site.Browser(page);
            Assert.Equal(4, (int)List(admin, handler, byCustomer)["total"]);
            var manager = Site.Browser(page, shopName, "shop123");
            // The manager gets o2 then o1, newest first, and neither of otherShop's orders.
            Assert.Equal(new[] { o2, o1 }, List(manager, handler, byCustomer)["rows"].Select(r => (int)r["id"]).ToArray());
            var managerWithoutShop = Site.Browser(page, noShop, "shop123");
            Assert.Equal(0, (int)List(managerWithoutShop, handler, byCustomer)["total"]);
            Assert.DoesNotContain(orderNO, Export(managerWithoutShop, page, "txtOrderNO", orderNO, "txtName", "", "ddlShopId", "0", "ddlOrderState", "0", "start", "", "end", ""));
            // Acting on another shop's order answers with statusCode 1003. Both that call and the
            // cancel by the shopless login must leave o3's state at waiting.
            Assert.Contains("\"statusCode\":1003", manager.Post(handler, "act", "daodian", "id", o3.ToString()));
            Assert.Contains("\"statusCode\":1003", managerWithoutShop.Post(handler, "act", "cancel", "id", o3.ToString()));
            Assert.Equal(waiting, Site.Sql("select orderState from Sys_ServiceOrder where id=@id", "@id", o3));

            // The order moves through its states one step at a time: daodian sets o1 to
            // Already_Reached, jieshu then sets it to Ended, and cancel sets o2 to
            // Appointment_Cancelled.
            manager.Post(handler, "act", "daodian", "id", o1.ToString());
            Assert.Equal((int)Common.Define.Configure.OrderState.Already_Reached, Site.Sql("select orderState from Sys_ServiceOrder where id=@id", "@id", o1));
            manager.Post(handler, "act", "jieshu", "id", o1.ToString());
            Assert.Equal((int)Common.Define.Configure.OrderState.Ended, Site.Sql("select orderState from Sys_ServiceOrder where id=@id", "@id", o1));
            manager.Post(handler, "act", "cancel", "id", o2.ToString());
            Assert.Equal((int)Common.Define.Configure.OrderState.Appointment_Cancelled, Site.Sql("select orderState from Sys_ServiceOrder where id=@id", "@id", o2));

            // The Referrer is set on the admin's shared HttpClient, so it applies to every later
            // request. Here it names the order's item page for the item handler, and it is set
            // back to the order list before the export.
            admin.Http.DefaultRequestHeaders.Referrer = new Uri(Site.Url + "/admin/page/serviceOrder/orderItem_list.aspx?orderId=" + o1);
            Assert.Equal(service, (string)List(admin, "/admin/page/ashx/serviceOrder/orderItem.ashx", "orderId", o1.ToString())["rows"][0]["serviceName"]);

            admin.Http.DefaultRequestHeaders.Referrer = new Uri(Site.Url + page);
            // Filtering by the order-number prefix alone, the admin's sheet must include
            // otherShop's order and the stateless order, along with the shop name.
            string sheet = Export(admin, page, "txtOrderNO", orderNO, "txtName", "", "ddlShopId", "0", "ddlOrderState", "0", "start", "", "end", "");
            Assert.Contains(orderNO + "c", sheet);
            Assert.Contains(orderNO + "d", sheet);
            Assert.Contains(shopName, sheet);
        }
    }
}

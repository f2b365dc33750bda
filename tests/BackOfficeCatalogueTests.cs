/*
 * Drives the back office's catalogue and content pages over HTTP. Each test checks what a save
 * produces in the list handlers, in the public API reached through site.Api, and in the upload
 * folder. Forms are sent either with PostBack or with Submit on HTML fetched earlier. A save
 * counts as successful when AssertSaved sees a 302 redirect back to the list page. Pictures come
 * from UploadPng, which returns the file name the server stored. That name is written into the
 * forms' hfd hidden fields, and several names in one field are joined with "|".
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace quaveria.Tests
{
    /// <summary>Back office: catalogue and content pages (goods, categories, services, shops, investment staff, brand
    /// promotion, wedding-room service items, single-record settings) and the upload handler.</summary>
    public class BackOfficeCatalogueTests
    {
        /// <summary>
        /// Base64 of the image bytes that every picture upload in these tests sends.
        /// </summary>
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

        /// <summary>The list script's getList request.</summary>
        static JToken List(Site site, string handler, params string[] filters)
        {
            // Returns a JToken rather than a JObject because the goods-type handler answers with a
            // bare array, which the tree test queries with Single.
            return site.List(handler, new[] { "sortName", "id", "sortOrder", "desc" }.Concat(filters).ToArray());
        }

        /// <summary>Posts a file to upload.ashx as the pages' upload script does; returns the body.</summary>
        static string Upload(Site site, string act, string dic, byte[] bytes, string fileName, string contentType, params string[] fields)
        {
            // Builds the form the way the upload script does. It sends act and dic, where dic is
            // the subfolder under /upload that the file is later read from. Then come any extra
            // name and value pairs, and the file goes last under the part name "file".
            var form = new MultipartFormDataContent();
            form.Add(new StringContent(act), "act");
            form.Add(new StringContent(dic), "dic");
            // fields must come in name and value pairs. With an odd count, reading fields[i + 1]
            // throws.
            for (int i = 0; i < fields.Length; i += 2) form.Add(new StringContent(fields[i + 1]), fields[i]);
            var file = new ByteArrayContent(bytes);
            file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            form.Add(file, "file", fileName);
            // Posts on the site's own HttpClient and blocks on Result. The raw body is returned
            // because callers parse either id or result from it.
            return site.Http.PostAsync("/admin/page/ashx/common/upload.ashx", form).Result.Content.ReadAsStringAsync().Result;
        }

        static string UploadPng(Site site, string dic)
        {
            // The returned id is the stored file name relative to /upload/{dic}/, and it is used
            // as-is in the hidden fields.
            return (string)JObject.Parse(Upload(site, "upload", dic, Convert.FromBase64String(Png), "a.png", "image/png"))["id"];
        }

        static void AssertSaved(HttpResponseMessage response, string list)
        {
            // A save answers 302 Found, and its Location must contain the list page, including any
            // query string carried over from the edit URL.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Contains(list, response.Headers.Location.ToString());
        }

        [Fact]
        public void GoodsAreAddedWithQrCodeListedEditedAndDeleted()
        {
            var site = Site.Browser("/admin/page/goods/goods_list.aspx");
            int typeId = Site.Insert("Sys_GoodsType", new { goodsTypeName = Site.Unique("礼品"), pId = 0, goodsTypeLevel = 1, isView = 1, sort = 1, isDelete = 2 });
            int subTypeId = Site.Insert("Sys_GoodsType", new { goodsTypeName = Site.Unique("喜糖"), pId = typeId, goodsTypeLevel = 2, isView = 1, sort = 1, isDelete = 2 });
            string banner = UploadPng(site, "goods"), name = Site.Unique("喜糖礼盒");

            // choosing the type fills the sub-type list (postback of ddlTypeId), then the form is saved
            const string edit = "/admin/page/goods/goods_edit.aspx?typeIdP=0&subTypeIdP=0";
            // The HTML returned by the dropdown postback becomes the base for the real save,
            // because only that form carries the sub-type options.
            string html = site.Submit(edit, site.Get(edit), "__EVENTTARGET", "ddlTypeId", "ddlTypeId", typeId.ToString())
                .Content.ReadAsStringAsync().Result;
            Assert.Contains("value=\"" + subTypeId + "\"", html);
            // hfdgoodsBanner holds two file names joined by "|". The redirect keeps the typeIdP
            // and subTypeIdP query string from the edit URL.
            AssertSaved(site.Submit(edit, html, "ddlTypeId", typeId.ToString(), "ddlSubTypeId", subTypeId.ToString(), "txtGoodsName", name,
                "txtDescription", "描述", "txtGoodsPrice", "19.90", "txtSort", "5", "ddlIsShelves", "1", "hfdgoodsBanner", banner + "|" + banner,
                "hfdgoodsDetail", banner, "btnSubmit", "保存"), "goods_list.aspx?typeIdP=0&subTypeIdP=0");

            var row = List(site, "/admin/page/ashx/goods/goods.ashx", "goodsName", name, "typeId", typeId.ToString(), "subTypeId", subTypeId.ToString(), "isShelves", "1")["rows"].Single();
            Assert.Equal(19.90m, (decimal)row["goodsPrice"]);
            // Saving generates a QR image named after the goods with ".jpg". It is fetched under
            // /upload/goods/ with the name escaped, since the name holds Chinese characters.
            Assert.Equal(name + ".jpg", (string)row["qrCode"]);
            Assert.Equal(HttpStatusCode.OK, site.Http.GetAsync("/upload/goods/" + Uri.EscapeDataString(name + ".jpg")).Result.StatusCode);
            // The public listing by sub-type must return exactly this goods.
            var api = site.Api("HuanXin/GetGoodsBySubTypeId", new { subTypeId, pageIndex = 1, pageSize = 10 });
            Assert.Equal(name, (string)api["body"]["goodsList"].Single()["goodsName"]);

            string id = (string)row["id"];
            // An edit through the handler keeps the same id, and the renamed goods is then found
            // under its new name.
            Assert.Equal(200, (int)JObject.Parse(site.Post("/admin/page/ashx/goods/goods.ashx", "act", "edit", "id", id, "goodsName", name + "改"))["statusCode"]);
            Assert.Equal(id, (string)List(site, "/admin/page/ashx/goods/goods.ashx", "goodsName", name + "改")["rows"].Single()["id"]);
            // delRange is given a single id here, and afterwards the name filter finds nothing.
            site.Post("/admin/page/ashx/goods/goods.ashx", "act", "delRange", "data", id);
            Assert.Equal(0, (int)List(site, "/admin/page/ashx/goods/goods.ashx", "goodsName", name)["total"]);
        }

        [Fact]
        public void GoodsTypesFormATreeThatTheGoodsApiShows()
        {
            var site = Site.Browser("/admin/page/goodsType/goodsType_list.aspx");
            string parent = Site.Unique("家纺"), child = Site.Unique("床品");
            // Saving without a pId in the URL makes a top-level type.
            AssertSaved(site.PostBack("/admin/page/goodsType/goodsType_edit.aspx", "txtGoodsTypeName", parent, "ddlIsView", "1", "txtSort", "3", "btnSubmit", "保存"), "goodsType_list.aspx");
            var tree = List(site, "/admin/page/ashx/goodsType/goodsType.ashx");
            string parentId = (string)tree.Single(t => (string)t["goodsTypeName"] == parent)["id"];
            // The pId in the edit URL makes the new type a child of parent, and the redirect keeps
            // that pId.
            AssertSaved(site.PostBack("/admin/page/goodsType/goodsType_edit.aspx?pId=" + parentId, "txtGoodsTypeName", child, "ddlIsView", "1", "txtSort", "1", "btnSubmit", "保存"), "goodsType_list.aspx?pId=" + parentId);

            var row = List(site, "/admin/page/ashx/goodsType/goodsType.ashx").Single(t => (string)t["goodsTypeName"] == child);
            Assert.Equal(parentId, (string)row["pId"]);
            // The child's level is derived from its parent: a parent at level 1 gives a child at
            // level 2.
            Assert.Equal(2, (int)row["goodsTypeLevel"]);
            // The goods API nests the child under the parent's subGoodsTypeList.
            var type = site.Api("HuanXin/GetGoods", new { pageIndex = 1, pageSize = 10 })["body"]["typeList"].Single(t => (string)t["goodsTypeName"] == parent);
            Assert.Equal(child, (string)type["subGoodsTypeList"].Single()["goodsTypeName"]);
            // Deleting a type that still has children is refused with this message.
            Assert.Equal("请先删除下级分类", (string)JObject.Parse(site.Post("/admin/page/ashx/goodsType/goodsType.ashx", "act", "del", "id", parentId))["info"]);
        }

        [Fact]
        public void ServicesAndServiceTypesAreSavedAndListed()
        {
            var site = Site.Browser("/admin/page/service/service_list.aspx");
            string typeName = Site.Unique("洗护"), name = Site.Unique("干洗西装");
            AssertSaved(site.PostBack("/admin/page/serviceType/serviceType_edit.aspx", "txtServiceTypeName", typeName, "ddlIsView", "1", "txtSort", "2", "btnSubmit", "保存"), "serviceType_list.aspx");
            string typeId = (string)List(site, "/admin/page/ashx/serviceType/serviceType.ashx", "serviceTypeName", typeName, "isView", "1")["rows"].Single()["id"];
            string pic = UploadPng(site, "service");

            AssertSaved(site.PostBack("/admin/page/service/service_edit.aspx", "ddlServiceTypeId", typeId, "txtServiceName", name, "txtDescription", "描述",
                "txtServicePrice", "35", "txtInitSalesVolume", "10", "txtSalesVolume", "0", "txtShowSalesVolume", "10", "txtSort", "1",
                "ddlIsShelves", "1", "hfdservicePic", pic, "btnSubmit", "保存"), "service_list.aspx");
            // The list handler's type filter is named serviceTypeIdP, not serviceTypeId.
            var row = List(site, "/admin/page/ashx/service/service.ashx", "serviceName", name, "serviceTypeIdP", typeId, "isShelves", "1")["rows"].Single();
            Assert.Equal(typeName, (string)row["serviceTypeName"]);
            Assert.Equal(pic, (string)row["servicePic"]);
            // A service type that still has services is refused deletion.
            Assert.Equal("请先删除服务分类下的服务", (string)JObject.Parse(site.Post("/admin/page/ashx/serviceType/serviceType.ashx", "act", "del", "id", typeId))["info"]);
        }

        [Fact]
        public void ShopsAreSavedWithRegionLocationAndTheirAdministrator()
        {
            var site = Site.Browser("/admin/page/shop/shop_list.aspx");
            string name = Site.Unique("门店"), logo = UploadPng(site, "shop");
            // txtLnglat is "longitude,latitude". The list shows it split into the two columns
            // checked below. txtPassword sets the password for the shop's login.
            AssertSaved(site.PostBack("/admin/page/shop/shop_edit.aspx", "txtShopName", name, "txtPhone", "13800000011", "txtTel", "0513-1234567",
                "txtBusinessDateTime", "9:00-21:00", "hfdProv", "江苏省", "hfdCity", "南通市", "hfdArea", "崇川区", "txtAddress", "人民路8号",
                "txtLnglat", "120.894,31.981", "ddlIsService", "1", "ddlIsView", "1", "txtPassword", "shop123", "hfdlogo", logo,
                "hfdshopBanner", logo, "hfdshopDetail", logo, "btnSubmit", "保存"), "shop_list.aspx");

            var row = List(site, "/admin/page/ashx/shop/shop.ashx", "shopName", name, "isView", "1", "prov", "江苏省", "city", "南通市", "area", "崇川区")["rows"].Single();
            Assert.Equal("120.894", (string)row["longitude"]);
            Assert.Equal("31.981", (string)row["latitude"]);
            // The public API, queried by the same region, must list the shop.
            var shops = site.Api("Index/GetInvestmentAndShop", new { prov = "江苏省", city = "南通市", area = "崇川区" })["body"]["shopList"];
            Assert.Contains(shops, s => (string)s["shopName"] == name);

            // the edit page does not send the stored password back; saved with the box left empty, the password stays
            string id = (string)row["id"], edit = "/admin/page/shop/shop_edit.aspx?editId=" + id, html = site.Get(edit);
            Assert.DoesNotContain("shop123", html);
            AssertSaved(site.Submit(edit, html, "txtShopName", name, "txtLnglat", "120.894,31.981", "txtPassword", "", "btnSubmit", "保存"), "shop_list.aspx?editId=" + id);
            var shopAdmin = new Site();
            // Logging in with the shop's name and the original password still redirects to
            // index.aspx.
            Assert.Equal("index.aspx", shopAdmin.Login(name, "shop123").Headers.Location.ToString().Split('/').Last());

            // deleting shops in a batch removes their logins, as deleting one does
            string other = Site.Unique("门店");
            // A second shop is inserted with its own login directly, so the batch delete covers
            // one shop made through the page and one made by insert.
            int otherId = Site.Insert("Sys_Shop", new { shopName = other, isDelete = 2, isView = 1, isService = 1, sort = 1 });
            Site.Insert("Sys_Admin", new { adminName = other, password = Common.Define.EncryPassword.Encrypt("shop123"), roleId = 2 });
            site.Post("/admin/page/ashx/shop/shop.ashx", "act", "delRange", "data", id + "," + otherId);
            // Both logins must be gone after the batch delete.
            Assert.Equal(0, (int)Site.Sql("SELECT COUNT(*) FROM Sys_Admin WHERE adminName IN (@a, @b)", "@a", name, "@b", other));
        }

        [Fact]
        public void InvestmentStaffAreSavedWithTheirRegion()
        {
            var site = Site.Browser("/admin/page/investment/investment_list.aspx");
            string name = Site.Unique("招商");
            // The region travels in the hidden fields hfdProv and hfdCity.
            AssertSaved(site.PostBack("/admin/page/investment/investment_edit.aspx", "hfdProv", "浙江省", "hfdCity", "杭州市", "txtName", name,
                "txtPhone", "13800000012", "btnSubmit", "保存"), "investment_list.aspx");

            var row = List(site, "/admin/page/ashx/investment/investment.ashx", "name", name, "prov", "浙江省", "city", "杭州市")["rows"].Single();
            Assert.Equal("13800000012", (string)row["phone"]);
            // The API is queried with an empty area and must still return the staff member saved
            // for that province and city.
            var staff = site.Api("Index/GetInvestmentAndShop", new { prov = "浙江省", city = "杭州市", area = "" })["body"]["investmentList"];
            Assert.Contains(staff, s => (string)s["name"] == name);

            // a user whose role may only list the staff cannot add one
            int roleId = Site.Insert("Sys_Role", new { roleName = Site.Unique("角色") });
            // The new role gets a permission row for the investment list page with buttonIds "10",
            // and the test relies on that row not allowing adds.
            Site.Insert("Sys_Permission", new { roleId, menuSn = "e557440f-00a9-53f1-b488-8b8c406b2e72", menuUrl = "/admin/page/investment/investment_list.aspx", menuName = "招商人员", sort = 3, buttonIds = "10" });
            string viewer = Site.Unique("查看"), refused = Site.Unique("招商");
            Site.Insert("Sys_Admin", new { adminName = viewer, password = Common.Define.EncryPassword.Encrypt("p"), roleId });
            // The viewer's save result is not checked directly. The refusal is shown by the admin
            // finding no row with that name below.
            Site.Browser("/admin/page/investment/investment_list.aspx", viewer, "p").PostBack("/admin/page/investment/investment_edit.aspx", "hfdProv", "浙江省",
                "hfdCity", "杭州市", "txtName", refused, "txtPhone", "13800000013", "btnSubmit", "保存");
            Assert.Equal(0, (int)List(site, "/admin/page/ashx/investment/investment.ashx", "name", refused)["total"]);
        }

        [Fact]
        public void BrandPromotionSavesPicturesAndVideo()
        {
            var site = Site.Browser("/admin/page/brandPromotion/brandPromotion_list.aspx");
            // The API returns the record currently offered, and its id becomes the edit target.
            string id = (string)site.Api("HuanXin/GetBrandPromotion", new { })["body"]["id"];
            Site.Insert("Sys_BrandPromotion", new { title = Site.Unique("品牌推广") });   // the edited row must stay the one offered
            string title = Site.Unique("品牌推广"), pic = UploadPng(site, "brandPromotion");
            // A few bytes are posted as v.mp4 through uploadVideo. The returned id is the stored
            // video name.
            string video = (string)JObject.Parse(Upload(site, "uploadVideo", "brandPromotion", new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 }, "v.mp4", "video/mp4"))["id"];

            AssertSaved(site.PostBack("/admin/page/brandPromotion/brandPromotion_edit.aspx?editId=" + id, "txtTitle", title, "hfdpics1", pic + "|" + pic,
                "hfdVideo", video, "hfdpics2", pic, "btnSubmit", "保存"), "brandPromotion_list.aspx?editId=" + id);
            Assert.Equal(id, (string)List(site, "/admin/page/ashx/brandPromotion/brandPromotion.ashx", "title", title)["rows"].Single()["id"]);
            var body = site.Api("HuanXin/GetBrandPromotion", new { })["body"];
            // Title, both picture fields and the video are read back from the API and compared in
            // this field order.
            Assert.Equal(new[] { title, pic + "|" + pic, video, pic }, new[] { "title", "pics1", "video", "pics2" }.Select(f => (string)body[f]));
            // The video is served from /upload/brandPromotion/ under its stored name.
            Assert.Equal(HttpStatusCode.OK, site.Http.GetAsync("/upload/brandPromotion/" + video).Result.StatusCode);
        }

        [Fact]
        public void WeddingRoomServiceItemsAreSavedAndOffered()
        {
            var site = Site.Browser("/admin/page/hFServiceItem/hFServiceItem_list.aspx");
            string name = Site.Unique("婚房布置");
            AssertSaved(site.PostBack("/admin/page/hFServiceItem/hFServiceItem_edit.aspx", "txtName", name, "ddlIsView", "1", "txtSort", "4", "btnSubmit", "保存"), "hFServiceItem_list.aspx");

            // The sort value of 4 must come back from the list unchanged.
            Assert.Equal(4, (int)List(site, "/admin/page/ashx/hFServiceItem/hFServiceItem.ashx", "name", name)["rows"].Single()["sort"]);
            // The HS service-item API must offer the new item.
            Assert.Contains(site.Api("HS/GetHSServiceItem", new { })["body"], i => (string)i["name"] == name);
        }

        [Fact]
        public void SingleRecordSettingsShowAndSaveTheSeededRow()
        {
            var site = Site.Browser("/admin/page/welcome.aspx");
            string hs = UploadPng(site, "hSCulture"), gyj = UploadPng(site, "baseSet"), map = UploadPng(site, "index");
            // The regex requires value="7" before id="txtPickDays" in the same tag, which is the
            // value of the record already on the page.
            Assert.Matches("value=\"7\"[^>]*id=\"txtPickDays\"", site.Get("/admin/page/baseSet/baseSet_list.aspx"));

            // These settings pages save in place and answer with a page containing 更新成功, instead
            // of the redirect that AssertSaved expects.
            Assert.Contains("更新成功", site.PostBack("/admin/page/hSCulture/hSCulture_list.aspx", "hfdhsPic1", hs, "hfdhsPic2", hs, "hfdhfPic", hs, "btnSubmit", "保存").Content.ReadAsStringAsync().Result);
            Assert.Contains("更新成功", site.PostBack("/admin/page/baseSet/baseSet_list.aspx", "txtCancelDays", "1", "txtPickDays", "7", "txtEvaluateDays", "7",
                "hfdguanjunPic", gyj, "hfdyajunPic", gyj, "hfdjijunPic", gyj, "btnSubmit", "保存").Content.ReadAsStringAsync().Result);
            Assert.Contains("更新成功", site.PostBack("/admin/page/bIndex/index_list.aspx", "hfdcompanyPic", map, "hfdmapPic", map, "btnSubmit", "保存").Content.ReadAsStringAsync().Result);

            // Each picture saved above is read back through the API that exposes it.
            Assert.Equal(hs, (string)site.Api("HS/GetHS", new { })["body"]["hfPic"]);
            Assert.Equal(gyj, (string)site.Api("HuanXin/GetGoods", new { pageIndex = 1, pageSize = 1 })["body"]["goodsResult"]["gyjPic"]["jijunPic"]);
            Assert.Equal(map, (string)site.Api("Index/GetIndex", new { })["body"]["index"]["mapPic"]);
            // The index settings page shows the saved map picture as a field value.
            Assert.Contains("value=\"" + map + "\"", site.Get("/admin/page/bIndex/index_list.aspx"));
        }

        [Fact]
        public void UploadsLandUnderTheUploadFolderAndLeaveItNever()
        {
            // A plain new Site is used here, not a Browser session opened on a page.
            var site = new Site();
            byte[] png = Convert.FromBase64String(Png);
            Func<string, string> file = body => (string)JObject.Parse(body)["id"];
            Func<string, byte[]> get = path => site.Http.GetByteArrayAsync(path).Result;

            // upload and uploadFile return the bytes unchanged. uploadm with maxWidth 1 is only
            // required to produce a non-empty file.
            Assert.Equal(png, get("/upload/t/" + file(Upload(site, "upload", "t", png, "a.png", "image/png"))));
            Assert.True(get("/upload/t/" + file(Upload(site, "uploadm", "t", png, "a.png", "image/png", "maxWidth", "1"))).Length > 0);
            Assert.Equal(png, get("/upload/t/" + file(Upload(site, "uploadFile", "t", png, "a.png", "image/png"))));
            // the server names every file, with an extension of the action's kind (a second upload of a name overwrites nothing)
            string video1 = file(Upload(site, "uploadVideo", "t", new byte[] { 1 }, "same.mp4", "video/mp4")), video2 = file(Upload(site, "uploadVideo", "t", new byte[] { 2 }, "same.mp4", "video/mp4"));
            Assert.EndsWith(".mp4", video2);
            // The second upload with the same original name left the first stored video untouched.
            Assert.Equal(new byte[] { 1 }, get("/upload/t/" + video1));
            // uploadm on a .jpg name returns a .jpg name.
            Assert.EndsWith(".jpg", file(Upload(site, "uploadm", "t", png, "a.jpg", "image/jpeg", "maxWidth", "1")));
            // A requested name with extra dots, or with no extension at all, still gets a .png
            // name. A .txt name is rejected with result "error".
            Assert.EndsWith(".png", file(Upload(site, "upload", "t", png, "a.png", "image/png", "name", "photo.v2.png")));
            Assert.EndsWith(".png", file(Upload(site, "upload", "t", png, "a.png", "image/png", "name", "photo")));
            Assert.Equal("error", (string)JObject.Parse(Upload(site, "upload", "t", png, "a.png", "image/png", "name", "notes.txt"))["result"]);
            // A text file sent to uploadVideo or uploadFile is rejected in the same way.
            Assert.Equal("error", (string)JObject.Parse(Upload(site, "uploadVideo", "t", new byte[] { 1 }, "notes.txt", "text/plain"))["result"]);
            Assert.Equal("error", (string)JObject.Parse(Upload(site, "uploadFile", "t", new byte[] { 1 }, "notes.txt", "text/html"))["result"]);
            // saveBase64Image takes a data URI and answers with the stored path itself, not JSON.
            string saved = site.Post("/admin/page/ashx/common/upload.ashx", "act", "saveBase64Image", "dic", "t", "image", "data:image/png;base64," + Png);
            Assert.StartsWith("/upload/t/", saved);
            Assert.True(get(saved).Length > 0);

            // Each of these dic values, which climb out of the upload folder or into other
            // folders, must be rejected.
            foreach (string dic in new[] { "..", "../bin", "../Upload/t", "t/../../admin" })
                Assert.Equal("error", (string)JObject.Parse(Upload(site, "upload", dic, png, "a.png", "image/png"))["result"]);
        }
    }
}

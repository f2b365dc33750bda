-- quaveria schema and start-up rows (T-SQL, SQL Server). Batches are separated by GO lines.
-- Tables: 27 (25 mapped by Model.quaveriaEntities, Order_Order/Order_OrderItem read by raw SQL only).
-- Dates are nvarchar "yyyy-MM-dd HH:mm:ss"; isDelete 2 = live, 1 = deleted; flags 1 = yes, 2 = no.

CREATE TABLE Sys_Admin (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    adminName nvarchar(50) NULL,
    password nvarchar(200) NULL,
    roleId int NOT NULL
)
GO
CREATE TABLE Sys_Role (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    roleName nvarchar(50) NULL,
    description nvarchar(500) NULL
)
GO
-- Sys_Permission.roleId holds role ids and department ids alike: department ids start far above the role ids
CREATE TABLE Sys_Dept (
    id int IDENTITY(100000,1) NOT NULL PRIMARY KEY,
    deptName nvarchar(50) NULL,
    pId int NULL,
    deptLevel int NULL,
    sort int NULL,
    isView int NULL
)
GO
CREATE TABLE Sys_Menu (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    menuSn nvarchar(50) NOT NULL,
    menuName nvarchar(50) NULL,
    menuUrl nvarchar(200) NULL,
    parentSn nvarchar(50) NULL,
    sort int NOT NULL,
    buttonIds nvarchar(500) NULL,
    isShow int NULL
)
GO
CREATE TABLE Sys_Permission (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    roleId int NOT NULL,
    menuSn nvarchar(50) NOT NULL,
    menuUrl nvarchar(200) NULL,
    menuName nvarchar(50) NULL,
    sort int NOT NULL,
    parentSn nvarchar(50) NULL,
    buttonIds nvarchar(500) NULL
)
GO
CREATE TABLE Sys_OperLog (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    operatorId int NOT NULL,
    page nvarchar(200) NULL,
    tableName nvarchar(50) NULL,
    pageName nvarchar(100) NULL,
    operatorDateTime nvarchar(30) NULL,
    type int NULL
)
GO
CREATE TABLE Sys_OperLogDtl (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    operLogId int NOT NULL,
    fieldName nvarchar(100) NULL,
    oldValue nvarchar(max) NULL,
    newValue nvarchar(max) NULL
)
GO
CREATE TABLE Sys_Shop (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    shopName nvarchar(100) NULL,
    phone nvarchar(50) NULL,
    tel nvarchar(50) NULL,
    businessDateTime nvarchar(100) NULL,
    prov nvarchar(50) NULL,
    city nvarchar(50) NULL,
    area nvarchar(50) NULL,
    address nvarchar(200) NULL,
    longitude nvarchar(50) NULL,
    latitude nvarchar(50) NULL,
    isService int NULL,
    isView int NULL,
    password nvarchar(200) NULL,
    logo nvarchar(500) NULL,
    shopBanner nvarchar(max) NULL,
    shopDetail nvarchar(max) NULL,
    isDelete int NULL,
    insDateTime nvarchar(30) NULL,
    sort int NULL
)
GO
CREATE TABLE User_Users (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name nvarchar(50) NULL,
    phone nvarchar(50) NULL,
    openId nvarchar(100) NULL,
    nickName nvarchar(100) NULL,
    headPic nvarchar(500) NULL,
    country nvarchar(50) NULL,
    prov nvarchar(50) NULL,
    city nvarchar(50) NULL
)
GO
CREATE TABLE Sys_ShoppingCart (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    userId int NOT NULL,
    shopId int NOT NULL,
    serviceId int NOT NULL,
    serviceTypeId int NULL,
    num int NULL,
    insDateTime nvarchar(30) NULL
)
GO
CREATE TABLE Sys_ServiceOrder (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    orderNO nvarchar(30) NULL,
    userId int NOT NULL,
    shopId int NOT NULL,
    orderState int NULL,
    totalPrice decimal(18,2) NULL,
    name nvarchar(50) NULL,
    phone nvarchar(50) NULL,
    remark nvarchar(500) NULL,
    score int NULL,
    evaluationContent nvarchar(1000) NULL,
    insDateTime nvarchar(30) NULL,
    shopDateTime nvarchar(30) NULL,
    jieshuDateTime nvarchar(30) NULL,
    pickUpDateTime nvarchar(30) NULL,
    evaluateDateTime nvarchar(30) NULL,
    cancelDateTime nvarchar(30) NULL
)
GO
CREATE TABLE Sys_ServiceOrderItem (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    serviceOrderId int NULL,
    userId int NULL,
    shopId int NULL,
    serviceId int NULL,
    num int NULL,
    servicePrice decimal(18,2) NULL
)
GO
CREATE TABLE Order_Order (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    orderState int NULL,
    totalPrice decimal(18,2) NULL,
    insDateTime nvarchar(30) NULL
)
GO
CREATE TABLE Order_OrderItem (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    orderId int NULL,
    goodsNum decimal(18,2) NULL
)
GO
CREATE TABLE Sys_GoodsType (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    goodsTypeName nvarchar(50) NULL,
    pId int NOT NULL,
    goodsTypeLevel int NULL,
    isView int NULL,
    sort int NULL,
    isDelete int NULL
)
GO
CREATE TABLE Goods_Goods (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    typeId int NULL,
    subTypeId int NULL,
    goodsName nvarchar(100) NULL,
    description nvarchar(1000) NULL,
    goodsPrice decimal(18,2) NULL,
    sort int NULL,
    isShelves int NULL,
    isDelete int NULL,
    goodsBanner nvarchar(max) NULL,
    goodsDetail nvarchar(max) NULL,
    qrCode nvarchar(200) NULL,
    insDateTime nvarchar(30) NULL
)
GO
CREATE TABLE Sys_ServiceType (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    serviceTypeName nvarchar(50) NULL,
    isView int NULL,
    sort int NULL,
    isDelete int NULL
)
GO
CREATE TABLE Sys_Service (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    serviceTypeId int NULL,
    serviceName nvarchar(100) NULL,
    description nvarchar(1000) NULL,
    servicePrice decimal(18,2) NULL,
    initSalesVolume int NULL,
    salesVolume int NULL,
    showSalesVolume int NULL,
    sort int NULL,
    isShelves int NULL,
    servicePic nvarchar(500) NULL,
    isDelete int NULL,
    insDateTime nvarchar(30) NULL
)
GO
CREATE TABLE Sys_Investment (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name nvarchar(50) NULL,
    phone nvarchar(50) NULL,
    prov nvarchar(50) NULL,
    city nvarchar(50) NULL,
    area nvarchar(50) NULL
)
GO
CREATE TABLE Sys_JoinApply (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    userId int NULL,
    name nvarchar(50) NULL,
    phone nvarchar(50) NULL,
    prov nvarchar(50) NULL,
    city nvarchar(50) NULL,
    area nvarchar(50) NULL,
    address nvarchar(200) NULL,
    insDateTime nvarchar(30) NULL
)
GO
CREATE TABLE Sys_FeedBack (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    userId int NULL,
    name nvarchar(50) NULL,
    phone nvarchar(50) NULL,
    content nvarchar(1000) NULL,
    insDateTime nvarchar(30) NULL
)
GO
CREATE TABLE Sys_HFApply (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    userId int NULL,
    name nvarchar(50) NULL,
    phone nvarchar(50) NULL,
    prov nvarchar(50) NULL,
    city nvarchar(50) NULL,
    area nvarchar(50) NULL,
    address nvarchar(200) NULL,
    hfsiIds nvarchar(500) NULL,
    insDateTime nvarchar(30) NULL
)
GO
CREATE TABLE Sys_HFServiceItem (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name nvarchar(100) NULL,
    isView int NULL,
    sort int NULL,
    isDelete int NULL
)
GO
CREATE TABLE Sys_BaseSet (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cancelDays int NULL,
    pickDays int NULL,
    evaluateDays int NULL,
    guanjunPic nvarchar(500) NULL,
    yajunPic nvarchar(500) NULL,
    jijunPic nvarchar(500) NULL
)
GO
CREATE TABLE Sys_Index (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    companyPic nvarchar(max) NULL,
    mapPic nvarchar(max) NULL
)
GO
CREATE TABLE Sys_HSCulture (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    hsPic1 nvarchar(max) NULL,
    hsPic2 nvarchar(max) NULL,
    hfPic nvarchar(max) NULL
)
GO
CREATE TABLE Sys_BrandPromotion (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    title nvarchar(200) NULL,
    pics1 nvarchar(max) NULL,
    pics2 nvarchar(max) NULL,
    video nvarchar(500) NULL,
    insDateTime nvarchar(30) NULL
)
GO

-- roles: 1 = super administrator (all rights), 2 = shop manager (hidden in the role and admin lists)
SET IDENTITY_INSERT Sys_Role ON
INSERT INTO Sys_Role (id, roleName, description) VALUES (1, N'超级管理员', N'拥有全部权限')
INSERT INTO Sys_Role (id, roleName, description) VALUES (2, N'门店', N'门店店长，只看本门店的服务订单')
SET IDENTITY_INSERT Sys_Role OFF
GO
-- administrator admin / admin123 (password = EncryPassword.Encrypt("admin123"))
SET IDENTITY_INSERT Sys_Admin ON
INSERT INTO Sys_Admin (id, adminName, password, roleId) VALUES (1, N'admin', N'FENDSGc1gW4p3mZpzuRytg==', 1)
SET IDENTITY_INSERT Sys_Admin OFF
GO
-- menus: top-level groups (parentSn NULL, no url, no buttons) and one row per back-office list page;
-- menuUrl is the full path that BaseHandle.CheckRole and BasePage.CheckRole look up; buttonIds are the
-- operation codes 10 list, 20 add, 30 delete, 40 edit, 50 batch delete, 140 cancel, 190 export,
-- 230 arrived, 240 finished; isShow 2 = page reached from another page, not shown in the menu.
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', N'系统管理', NULL, NULL, 1, NULL, 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'd5d9e76e-43e6-52cc-950b-ee10dc3795a9', N'管理员管理', N'/admin/page/admin/admin_list.aspx', N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', 1, N'10,20,30,40,50', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'e8c54216-707b-52cd-99a7-625feb81072c', N'角色管理', N'/admin/page/role/role_list.aspx', N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', 2, N'10,20,30,40,50', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'006b6054-da1d-5df4-af4e-fc66a7416784', N'部门管理', N'/admin/page/dept/dept_list.aspx', N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', 3, N'10,20,30,40,50', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'52ae6145-2805-53b0-bccd-ed6d5a672b7c', N'菜单管理', N'/admin/page/menu/menu_list.aspx', N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', 4, N'10,20,30,40', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'583ff36e-7be8-54b6-b45d-97c9fe017851', N'基础设置', N'/admin/page/baseSet/baseSet_list.aspx', N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', 5, N'10,40', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'ee3a0f36-fb3c-52ae-95f9-12eda887785a', N'操作日志', N'/admin/page/operLog/operLog_list.aspx', N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', 6, N'10', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'14325223-7b44-5364-b82f-544342eac5bd', N'操作日志明细', N'/admin/page/operLog/operLogDtl_list.aspx', N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', 7, N'10', 2)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', N'首页管理', NULL, NULL, 2, NULL, 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'b2bf0680-75eb-531c-88bc-214fa56d51b0', N'首页设置', N'/admin/page/bIndex/index_list.aspx', N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', 1, N'10,40', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'bdfa417d-3223-5139-97a2-8afe11ed10b1', N'品牌推广', N'/admin/page/brandPromotion/brandPromotion_list.aspx', N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', 2, N'10,20,30,40,50', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'e557440f-00a9-53f1-b488-8b8c406b2e72', N'招商人员', N'/admin/page/investment/investment_list.aspx', N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', 3, N'10,20,30,40,50', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'c694ec8f-35b4-5420-8cfa-599744c6b4df', N'加盟申请', N'/admin/page/joinApply/joinApply_list.aspx', N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', 4, N'10,30,40,50,190', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'1470e3b2-f9ba-5823-a6a4-ea8f422d0612', N'客户反馈', N'/admin/page/feedBack/feedBack_list.aspx', N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', 5, N'10,190', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'24ad59d9-cae6-5ac6-95fa-daf15b08b5e3', N'商品管理', NULL, NULL, 3, NULL, 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'743120c4-a860-5d4c-8739-cc8c1a89a04d', N'商品分类', N'/admin/page/goodsType/goodsType_list.aspx', N'24ad59d9-cae6-5ac6-95fa-daf15b08b5e3', 1, N'10,20,30,40', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'cde1a45e-db47-5c0e-8d0a-ac306546746a', N'商品列表', N'/admin/page/goods/goods_list.aspx', N'24ad59d9-cae6-5ac6-95fa-daf15b08b5e3', 2, N'10,20,30,40,50', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'dcb05425-e141-5035-9804-bbf583255d81', N'洗护管理', NULL, NULL, 4, NULL, 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'0ecd37be-78e8-5d89-bac2-ce6c842fcf97', N'门店管理', N'/admin/page/shop/shop_list.aspx', N'dcb05425-e141-5035-9804-bbf583255d81', 1, N'10,20,30,40,50', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'e2ac4a8a-115b-5859-85a0-fb3c8308f886', N'服务分类', N'/admin/page/serviceType/serviceType_list.aspx', N'dcb05425-e141-5035-9804-bbf583255d81', 2, N'10,20,30,40,50', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'61b7f9cb-66cb-5be3-bcab-4e5cc43dd430', N'服务管理', N'/admin/page/service/service_list.aspx', N'dcb05425-e141-5035-9804-bbf583255d81', 3, N'10,20,30,40,50', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'0e7d96c3-7531-55ee-9394-0448f52dbadc', N'订单管理', NULL, NULL, 5, NULL, 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'3c2542ea-4e95-5cc2-bf1c-f2c819f87dd5', N'服务订单', N'/admin/page/serviceOrder/serviceOrder_list.aspx', N'0e7d96c3-7531-55ee-9394-0448f52dbadc', 1, N'10,140,190,230,240', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'bc3cb408-686f-5aeb-b9fe-be0599826514', N'订单明细', N'/admin/page/serviceOrder/orderItem_list.aspx', N'0e7d96c3-7531-55ee-9394-0448f52dbadc', 2, N'10,30,40', 2)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'355903d2-e217-5d06-a18f-4c7d8d7da8d2', N'惠生活', NULL, NULL, 6, NULL, 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'8c8e9cda-ca49-5454-8044-c511f680a3e0', N'婚俗文化', N'/admin/page/hSCulture/hSCulture_list.aspx', N'355903d2-e217-5d06-a18f-4c7d8d7da8d2', 1, N'10,40', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'8f39edf3-7c20-5afa-a50a-694cefda5cde', N'婚房预约项', N'/admin/page/hFServiceItem/hFServiceItem_list.aspx', N'355903d2-e217-5d06-a18f-4c7d8d7da8d2', 2, N'10,20,30,40,50', 1)
INSERT INTO Sys_Menu (menuSn, menuName, menuUrl, parentSn, sort, buttonIds, isShow) VALUES (N'bfc273a4-ba35-5218-bf51-42a7000b4331', N'婚房定制申请', N'/admin/page/hFApply/hFApply_list.aspx', N'355903d2-e217-5d06-a18f-4c7d8d7da8d2', 3, N'10,190', 1)
GO
-- permissions: role 1 holds every menu with all its buttons; role 2 (shop manager) the service orders.
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', NULL, N'系统管理', 1, NULL, NULL)
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'd5d9e76e-43e6-52cc-950b-ee10dc3795a9', N'/admin/page/admin/admin_list.aspx', N'管理员管理', 1, N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', N'10,20,30,40,50')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'e8c54216-707b-52cd-99a7-625feb81072c', N'/admin/page/role/role_list.aspx', N'角色管理', 2, N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', N'10,20,30,40,50')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'006b6054-da1d-5df4-af4e-fc66a7416784', N'/admin/page/dept/dept_list.aspx', N'部门管理', 3, N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', N'10,20,30,40,50')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'52ae6145-2805-53b0-bccd-ed6d5a672b7c', N'/admin/page/menu/menu_list.aspx', N'菜单管理', 4, N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', N'10,20,30,40')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'583ff36e-7be8-54b6-b45d-97c9fe017851', N'/admin/page/baseSet/baseSet_list.aspx', N'基础设置', 5, N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', N'10,40')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'ee3a0f36-fb3c-52ae-95f9-12eda887785a', N'/admin/page/operLog/operLog_list.aspx', N'操作日志', 6, N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', N'10')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'14325223-7b44-5364-b82f-544342eac5bd', N'/admin/page/operLog/operLogDtl_list.aspx', N'操作日志明细', 7, N'6a7ead44-921d-5031-9fc9-5c7edf7d4b55', N'10')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', NULL, N'首页管理', 2, NULL, NULL)
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'b2bf0680-75eb-531c-88bc-214fa56d51b0', N'/admin/page/bIndex/index_list.aspx', N'首页设置', 1, N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', N'10,40')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'bdfa417d-3223-5139-97a2-8afe11ed10b1', N'/admin/page/brandPromotion/brandPromotion_list.aspx', N'品牌推广', 2, N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', N'10,20,30,40,50')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'e557440f-00a9-53f1-b488-8b8c406b2e72', N'/admin/page/investment/investment_list.aspx', N'招商人员', 3, N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', N'10,20,30,40,50')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'c694ec8f-35b4-5420-8cfa-599744c6b4df', N'/admin/page/joinApply/joinApply_list.aspx', N'加盟申请', 4, N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', N'10,30,40,50,190')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'1470e3b2-f9ba-5823-a6a4-ea8f422d0612', N'/admin/page/feedBack/feedBack_list.aspx', N'客户反馈', 5, N'f1f97d25-7538-5e4a-9a17-7f9c2a3df642', N'10,190')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'24ad59d9-cae6-5ac6-95fa-daf15b08b5e3', NULL, N'商品管理', 3, NULL, NULL)
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'743120c4-a860-5d4c-8739-cc8c1a89a04d', N'/admin/page/goodsType/goodsType_list.aspx', N'商品分类', 1, N'24ad59d9-cae6-5ac6-95fa-daf15b08b5e3', N'10,20,30,40')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'cde1a45e-db47-5c0e-8d0a-ac306546746a', N'/admin/page/goods/goods_list.aspx', N'商品列表', 2, N'24ad59d9-cae6-5ac6-95fa-daf15b08b5e3', N'10,20,30,40,50')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'dcb05425-e141-5035-9804-bbf583255d81', NULL, N'洗护管理', 4, NULL, NULL)
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'0ecd37be-78e8-5d89-bac2-ce6c842fcf97', N'/admin/page/shop/shop_list.aspx', N'门店管理', 1, N'dcb05425-e141-5035-9804-bbf583255d81', N'10,20,30,40,50')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'e2ac4a8a-115b-5859-85a0-fb3c8308f886', N'/admin/page/serviceType/serviceType_list.aspx', N'服务分类', 2, N'dcb05425-e141-5035-9804-bbf583255d81', N'10,20,30,40,50')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'61b7f9cb-66cb-5be3-bcab-4e5cc43dd430', N'/admin/page/service/service_list.aspx', N'服务管理', 3, N'dcb05425-e141-5035-9804-bbf583255d81', N'10,20,30,40,50')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'0e7d96c3-7531-55ee-9394-0448f52dbadc', NULL, N'订单管理', 5, NULL, NULL)
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'3c2542ea-4e95-5cc2-bf1c-f2c819f87dd5', N'/admin/page/serviceOrder/serviceOrder_list.aspx', N'服务订单', 1, N'0e7d96c3-7531-55ee-9394-0448f52dbadc', N'10,140,190,230,240')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'bc3cb408-686f-5aeb-b9fe-be0599826514', N'/admin/page/serviceOrder/orderItem_list.aspx', N'订单明细', 2, N'0e7d96c3-7531-55ee-9394-0448f52dbadc', N'10,30,40')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'355903d2-e217-5d06-a18f-4c7d8d7da8d2', NULL, N'惠生活', 6, NULL, NULL)
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'8c8e9cda-ca49-5454-8044-c511f680a3e0', N'/admin/page/hSCulture/hSCulture_list.aspx', N'婚俗文化', 1, N'355903d2-e217-5d06-a18f-4c7d8d7da8d2', N'10,40')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'8f39edf3-7c20-5afa-a50a-694cefda5cde', N'/admin/page/hFServiceItem/hFServiceItem_list.aspx', N'婚房预约项', 2, N'355903d2-e217-5d06-a18f-4c7d8d7da8d2', N'10,20,30,40,50')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (1, N'bfc273a4-ba35-5218-bf51-42a7000b4331', N'/admin/page/hFApply/hFApply_list.aspx', N'婚房定制申请', 3, N'355903d2-e217-5d06-a18f-4c7d8d7da8d2', N'10,190')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (2, N'0e7d96c3-7531-55ee-9394-0448f52dbadc', NULL, N'订单管理', 5, NULL, NULL)
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (2, N'3c2542ea-4e95-5cc2-bf1c-f2c819f87dd5', N'/admin/page/serviceOrder/serviceOrder_list.aspx', N'服务订单', 1, N'0e7d96c3-7531-55ee-9394-0448f52dbadc', N'10,140,190,230,240')
INSERT INTO Sys_Permission (roleId, menuSn, menuUrl, menuName, sort, parentSn, buttonIds) VALUES (2, N'bc3cb408-686f-5aeb-b9fe-be0599826514', N'/admin/page/serviceOrder/orderItem_list.aspx', N'订单明细', 2, N'0e7d96c3-7531-55ee-9394-0448f52dbadc', N'10')
GO
-- single-row settings edited in place by the settings pages
INSERT INTO Sys_BaseSet (cancelDays, pickDays, evaluateDays, guanjunPic, yajunPic, jijunPic) VALUES (1, 7, 7, N'', N'', N'')
INSERT INTO Sys_Index (companyPic, mapPic) VALUES (N'', N'')
INSERT INTO Sys_HSCulture (hsPic1, hsPic2, hfPic) VALUES (N'', N'', N'')
INSERT INTO Sys_BrandPromotion (title, pics1, pics2, video, insDateTime) VALUES (N'品牌推广', N'', N'', N'', N'2024-01-01 00:00:00')
GO

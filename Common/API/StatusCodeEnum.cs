using System.ComponentModel;

namespace Common.API
{
    /// <summary>
    /// Status codes returned to clients. Members of the same meaning share a value and a text:
    /// 200 success, 500 server error, 1003 no permission; the others have their own value.
    /// </summary>
    public enum StatusCodeEnum
    {
        // 200: success
        [Description("操作成功")] Success200 = 200,
        [Description("操作成功")] SUCCESS = 200,
        [Description("操作成功")] Success = 200,
        [Description("操作成功")] OK = 200,
        [Description("操作成功")] ok = 200,
        [Description("操作成功")] 正确 = 200,
        [Description("操作成功")] 正常 = 200,
        [Description("操作成功")] ActionSuccess = 200,
        [Description("操作成功")] 请求成功 = 200,

        // 500: server error (caught exceptions)
        [Description("服务器错误")] ServiceError500 = 500,
        [Description("服务器错误")] 服务器错误 = 500,
        [Description("服务器错误")] ServerError = 500,
        [Description("服务器错误")] Error_Server = 500,
        [Description("服务器错误")] 内部服务器错误 = 500,
        [Description("服务器错误")] ERROR = 500,
        [Description("服务器错误")] Error = 500,
        [Description("服务器错误")] error = 500,
        [Description("服务器错误")] Fail = 500,
        [Description("服务器错误")] DBFail = 500,

        // 1003: no permission
        [Description("无权限")] 无权限 = 1003,
        [Description("无权限")] Auth = 1003,
        [Description("无权限")] NoPermissionLessButton = 1003,
        [Description("无权限")] NoAuthority = 1003,
        [Description("无权限")] NoAuthorization = 1003,
        [Description("无权限")] NoPermission = 1003,
        [Description("无权限")] Error_NoPermission = 1003,
        [Description("无权限")] NoAuthorOprate = 1003,
        [Description("无权限")] MissingPermission = 1003,
        [Description("无权限")] PermissionDenied = 1003,
        [Description("无权限")] 无访问权限 = 1003,
        [Description("您没有权限执行该操作")] 您没有权限执行该操作 = 1004,
        [Description("非法权限")] 非法权限 = 1005,
        [Description("数据访问失败")] 数据访问失败 = 1006,

        // 11xx: request checks of the API filters
        [Description("参数错误")] ParameterError = 1101,
        [Description("请求超时")] signatureTimeout = 1102,
        [Description("未获取到Token缓存")] NoGetTokenCache = 1103,
        [Description("请求方式错误！")] NoMethod = 1104,
        [Description("签名验证失败")] NoSignUrl = 1105,

        // 2xxx: refused by a business rule
        [Description("用户不存在")] UserNotExist = 2001,
        [Description("账户信息异常")] 账户信息异常 = 2002,
        [Description("警告")] Warning = 2003,
        [Description("当前订单状态不可删除")] OrderStateNoDelete = 2004,
        [Description("当前订单状态不可修改")] OrderStateNoUpdate = 2005,
        [Description("服务不存在")] 服务不存在 = 2006,
        [Description("订单不存在")] 订单不存在 = 2007,
        [Description("订单不可取货")] 订单不可取货 = 2008,
        [Description("订单不可评价")] 订单不可评价 = 2009,

        // 3xxx: the operation failed (3005 = still has children, as the literal 3005 elsewhere)
        [Description("购物车添加失败")] 购物车添加失败 = 3001,
        [Description("购物车删除失败")] 购物车删除失败 = 3002,
        [Description("购物车更新失败")] 购物车更新失败 = 3003,
        [Description("订单创建失败")] 订单创建失败 = 3004,
        [Description("操作失败")] DefaultFail = 3005,
        [Description("订单更新失败")] 订单更新失败 = 3006,
        [Description("更新失败")] Error_Update = 3007,

        // 400x: inserts of the mini-program API
        [Description("加盟申请提交失败")] InsertFailed4005 = 4005,
        [Description("婚房定制申请提交失败")] InsertFailed4006 = 4006,
        [Description("意见反馈提交失败")] InsertFailed4007 = 4007,
    }
}

namespace Common.Define.Configure
{
    // Names sharing a value are aliases. Enum.GetName/ToString binary-search the members in declaration order
    // (ascending values), so the aliases are placed for that search to land on the Chinese name.

    /// <summary>Operation codes.</summary>
    public enum OperatorType
    {
        查看 = 10, GetList = 10, Query = 10, 列表 = 10,
        添加 = 20,
        删除 = 30, Remove = 30, Delete = 30,
        修改 = 40, 编辑 = 40, Edit = 40, Update = 40,
        DeleteRange = 50, 批量删除 = 50,
        取消 = 140,
        导出 = 190,
        到店 = 230,
        结束 = 240,
    }

    /// <summary>Placeholder entries of drop-down lists.</summary>
    public enum ChooseItem { 请选择 = 0, 不限 = 1, 全部 = 2, All = 3, Choose = 4 }

    /// <summary>Sys_ServiceOrder.orderState.</summary>
    public enum OrderState
    {
        Stay_Appointment = 1, 待接受 = 1,
        服务中 = 2, Already_Reached = 2,
        待洗护 = 3, Ended = 3,
        已取货 = 4,
        已完成 = 5,
        已取消 = 6, Appointment_Cancelled = 6,
    }

    public enum IsShelves { 上架 = 1, 下架 = 2 }

    /// <summary>isDelete: 1 deleted, 2 live.</summary>
    public enum IsDelete { yes = 1, no = 2 }

    public enum YesOrNo { 是 = 1, 否 = 2 }

    public enum OperType { Query = 10, Delete = 30, Update = 40, BatchDelete = 50 }

    public enum Permission { Delete = 30, Update = 40 }

    public enum ControlAction { Save = 20, Edit = 40 }
}

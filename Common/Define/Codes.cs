namespace Common.Define
{
    // Operation (button) codes kept in Sys_Menu.buttonIds / Sys_Permission.buttonIds:
    // 10 list, 20 add, 30 delete, 40 edit, 50 batch delete, 140 cancel, 190 export, 230 arrived, 240 finished.
    // Holders whose members are turned into text with ToString() hold the numbers themselves.

    public static class Enums
    {
        public enum OperType { Visit = 10, Delete = 30, Edit = 40, DeleteRange = 50 }
    }

    public class OperTypeEnum
    {
        public const int 列表 = 10, 删除 = 30, 编辑 = 40, 批量删除 = 50;

        public enum Type { GetList = 10, Delete = 30, Update = 40, DeleteRange = 50 }
    }

    public class ButtonEnum
    {
        public const int 删除 = 30, 修改 = 40;

        public enum Type { Delete = 30, Update = 40 }
    }

    public enum ButtonList { 添加 = 20, 编辑 = 40 }

    public static class ButtonPermission
    {
        public const string btnAdd = "20", btnEdit = "40";
    }

    public static class EnumButton
    {
        public const int 新增 = 20, 修改 = 40, 保存 = 40;
    }

    public enum OperLogEnum { 添加 = 20, 修改 = 40, 流水导出 = 190 }

    /// <summary>Role ids: 2 is the shop (门店) role.</summary>
    public class RoleEnum
    {
        public const int Administrator = 2;

        public enum Type { 门店 = 2 }
    }

    public class OrderStateEnum
    {
        public enum Type { 待接受 = 1, 服务中 = 2, 待洗护 = 3, 已取货 = 4, 已完成 = 5, 已取消 = 6 }
    }

    /// <summary>isDelete: 1 deleted, 2 live.</summary>
    public enum IsDelete { Y = 1, N = 2 }

    public enum NormalStatus { 删除 = 1, 使用 = 2 }

    public enum IsOrNotType { 是 = 1, 否 = 2 }
}

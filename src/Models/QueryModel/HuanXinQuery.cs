using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 环信Query对象
    /// </summary>
    public class HuanXinQuery
    {
    }
}

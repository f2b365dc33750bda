using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 院线Query对象
    /// </summary>
    public class HSQuery
    {
    }
}

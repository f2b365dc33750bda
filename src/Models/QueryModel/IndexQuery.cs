using quaveria.Models.ResultModel;
using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 系统 Query对象
    /// </summary>
    public class IndexQuery: PCA
    {
    }
}

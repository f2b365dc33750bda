using System;
using System.Data.SqlClient;
using System.Net;
using Xunit;

namespace quaveria.Tests
{
    /// <summary>The SQL Server stand-in: the schema and start-up rows, and the SQL Server behaviour the project's SQL rests on.</summary>
    public class DatabaseTests
    {
        [Fact]
        public void SeededAdministratorSignsIn()
        {
            var site = new Site();
            Assert.Equal(HttpStatusCode.Redirect, site.Http.GetAsync("/admin/page/admin/admin_list.aspx").Result.StatusCode);
            var login = site.Login();
            Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
            Assert.EndsWith("/admin/page/index.aspx", login.Headers.Location.ToString());
            Assert.Equal(HttpStatusCode.OK, site.Http.GetAsync("/admin/page/admin/admin_list.aspx").Result.StatusCode);
        }

        [Fact]
        public void ResultsHaveTheTypesSqlServerGives()
        {
            int shopId = Site.Insert("Sys_Shop", new { shopName = Site.Unique("shop"), isDelete = 2 });
            Site.Insert("Sys_ServiceOrder", new { userId = 1, shopId, orderState = 5, totalPrice = 12.50m, score = 4 });
            Site.Insert("Sys_ServiceOrder", new { userId = 1, shopId, orderState = 5, totalPrice = 7.25m, score = 5 });
            Assert.IsType<int>(Site.Sql("select count(*) from Sys_ServiceOrder where shopId=" + shopId));
            Assert.Equal(19.75m, Site.Sql("select isnull(sum(totalPrice),0) from Sys_ServiceOrder where shopId=@s", "@s", shopId));
            Assert.Equal(9, Site.Sql("SELECT SUM(score) FROM Sys_ServiceOrder where shopId=" + shopId));
            Assert.IsType<double>(Site.Sql("select ROUND(6378.138 * 2 * ASIN(SQRT(0.5)),1)"));
            Assert.IsType<long>(Site.Sql("SELECT top 1 rownumber FROM (SELECT ROW_NUMBER() OVER ( ORDER BY id ) AS rownumber,* from Sys_Role ) A where rownumber >1"));
            Assert.Equal(5.00m, Site.Sql("select isnull((select cast (SUM(score)/(COUNT(id)+0.00) as NUMERIC(18,2)) from Sys_ServiceOrder where shopId=-1),5)"));
        }

        [Fact]
        public void RolledBackWritesAreGoneAndErrorsAreSqlErrors()
        {
            string name = Site.Unique("role");
            using (var connection = new SqlConnection(Site.ConnectionString))
            {
                connection.Open();
                var transaction = connection.BeginTransaction();
                var insert = new SqlCommand("insert into Sys_Role (roleName) values (@n)", connection, transaction);
                insert.Parameters.AddWithValue("@n", name);
                Assert.Equal(1, insert.ExecuteNonQuery());
                transaction.Rollback();
                var error = Assert.Throws<SqlException>(() => new SqlCommand("select nosuchcolumn from Sys_Role", connection).ExecuteScalar());
                Assert.Equal(207, error.Number);
                Assert.Equal(1, new SqlCommand("select count(*) from Sys_Role where id = 1", connection).ExecuteScalar());
            }
            Assert.Equal(0, Site.Sql("select count(*) from Sys_Role where roleName=@n", "@n", name));
        }

        [Fact]
        public void NullsSortLowestAsInSqlServer()
        {
            string prefix = Site.Unique("item");
            Site.Insert("Sys_HFServiceItem", new { name = prefix + "a", sort = (int?)null });
            Site.Insert("Sys_HFServiceItem", new { name = prefix + "b", sort = (int?)3 });
            Assert.Equal(prefix + "a", Site.Sql("select top 1 name from Sys_HFServiceItem where name like @p order by sort", "@p", prefix + "%"));
            Assert.Equal(prefix + "b", Site.Sql("select top 1 name from Sys_HFServiceItem where name like @p order by sort desc", "@p", prefix + "%"));
        }
    }
}

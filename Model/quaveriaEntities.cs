using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Model
{
    /// <summary>
    /// The site's EF6 context. Each DbSet maps to a table of the same name.
    /// </summary>
    public class quaveriaEntities : DbContext
    {
        static quaveriaEntities()
        {
            // A null initializer means EF never creates or changes the schema, so the tables must
            // already exist.
            Database.SetInitializer<quaveriaEntities>(null);
        }

        /// <summary>
        /// Reads the connection string named quaveriaEntities from the config file.
        /// </summary>
        public quaveriaEntities()
            : base("name=quaveriaEntities")
        {
            // entities are serialized to JSON as they are: no proxies, no lazy loading
            Configuration.ProxyCreationEnabled = false;
            // Related rows are never loaded on access; they must be queried explicitly.
            Configuration.LazyLoadingEnabled = false;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Table names equal the class names, for example Sys_Admin and not Sys_Admins.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public virtual DbSet<Sys_Admin> Sys_Admin { get; set; }
        public virtual DbSet<Sys_Role> Sys_Role { get; set; }
        public virtual DbSet<Sys_Dept> Sys_Dept { get; set; }
        public virtual DbSet<Sys_Menu> Sys_Menu { get; set; }
        public virtual DbSet<Sys_Permission> Sys_Permission { get; set; }
        public virtual DbSet<Sys_OperLog> Sys_OperLog { get; set; }
        public virtual DbSet<Sys_OperLogDtl> Sys_OperLogDtl { get; set; }
        public virtual DbSet<Sys_Shop> Sys_Shop { get; set; }
        public virtual DbSet<User_Users> User_Users { get; set; }
        public virtual DbSet<Sys_ShoppingCart> Sys_ShoppingCart { get; set; }
        public virtual DbSet<Sys_ServiceOrder> Sys_ServiceOrder { get; set; }
        public virtual DbSet<Sys_ServiceOrderItem> Sys_ServiceOrderItem { get; set; }
        public virtual DbSet<Sys_GoodsType> Sys_GoodsType { get; set; }
        public virtual DbSet<Goods_Goods> Goods_Goods { get; set; }
        public virtual DbSet<Sys_ServiceType> Sys_ServiceType { get; set; }
        public virtual DbSet<Sys_Service> Sys_Service { get; set; }
        public virtual DbSet<Sys_Investment> Sys_Investment { get; set; }
        public virtual DbSet<Sys_JoinApply> Sys_JoinApply { get; set; }
        public virtual DbSet<Sys_FeedBack> Sys_FeedBack { get; set; }
        public virtual DbSet<Sys_HFApply> Sys_HFApply { get; set; }
        public virtual DbSet<Sys_HFServiceItem> Sys_HFServiceItem { get; set; }
        public virtual DbSet<Sys_BaseSet> Sys_BaseSet { get; set; }
        public virtual DbSet<Sys_Index> Sys_Index { get; set; }
        public virtual DbSet<Sys_HSCulture> Sys_HSCulture { get; set; }
        public virtual DbSet<Sys_BrandPromotion> Sys_BrandPromotion { get; set; }
    }
}

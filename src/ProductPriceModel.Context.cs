/*
 * Entity Framework DbContext that exposes one DbSet per mapped entity, including the price, plan,
 * product, country and currency types. It connects through the connection string named
 * ProductPriceEntities in configuration, and that string supplies both the database and the model.
 * Code-first conventions are never meant to build the model.
 */
namespace wcfProductPrice
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class ProductPriceEntities : DbContext
    {
        /// <summary>
        /// With the "name=" form, Entity Framework looks only in configuration, and construction
        /// fails if no connection string has that name.
        /// </summary>
        public ProductPriceEntities()
            : base("name=ProductPriceEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Entity Framework calls this only when building a model by code-first conventions.
            // Reaching it means the named connection string lacks model metadata, so this fails
            // instead of inferring a wrong mapping.
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<ip2nationCountries> ip2nationCountries { get; set; }
        public DbSet<PCSpeedupPro> PCSpeedupProes { get; set; }
        public DbSet<WindowsPCRepair> WindowsPCRepairs { get; set; }
        public DbSet<USSystemCare> USSystemCares { get; set; }
        public DbSet<APM> APMs { get; set; }
        public DbSet<AdvancedSystemCare> AdvancedSystemCares { get; set; }
        public DbSet<DriverUpdater> DriverUpdaters { get; set; }
        public DbSet<AdvancedPCFixer> AdvancedPCFixers { get; set; }
        public DbSet<UMM> UMMs { get; set; }
        public DbSet<MacMechanic> MacMechanics { get; set; }
        public DbSet<HistoryFixer> HistoryFixers { get; set; }
        public DbSet<MacAdwareCleaner> MacAdwareCleaners { get; set; }
        public DbSet<MacDuplicateCleaner> MacDuplicateCleaners { get; set; }
        public DbSet<PornScrubber> PornScrubbers { get; set; }
        public DbSet<ProdPrice> ProdPrices { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<ip2nationcurrency> ip2nationcurrency { get; set; }
        public DbSet<MasterPlan> MasterPlans { get; set; }
        public DbSet<PlanProdPrice> PlanProdPrices { get; set; }
    }
}

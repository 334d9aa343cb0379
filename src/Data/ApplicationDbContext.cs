/*
 * Maps the voucher, line and lookup entities to tables through Entity Framework Core and seeds
 * fixed rows, so a newly created database already has something to reference. A voucher header
 * points to a transaction type and a department, each line points to a category, an item and a
 * department, and the seeded items carry the starting rate and stock that voucher lines read and
 * move.
 */
using AppOne.Models;
using Microsoft.EntityFrameworkCore;

namespace AppOne.Data
{
    public class ApplicationDbContext : DbContext
    {
        /// <summary>
        /// Options come from dependency injection in the program, or are built directly over a
        /// shared SQLite connection in the tests.
        /// </summary>
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
        }

        public DbSet<MaterialInwardMaster> MaterialInwardMasters { get; set; }
        public DbSet<MaterialInwardDetail> MaterialInwardDetails { get; set; }
        public DbSet<TransactionType> TransactionTypes { get; set; }
        public DbSet<Department> Departments { get; set; }
        public DbSet<ItemCategory> ItemCategories { get; set; }
        public DbSet<ItemMaster> ItemMasters { get; set; }

        // No screen manages these lookups, so they are seeded.
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // HasData needs explicit key values; the Operator sign decides whether a voucher's
            // lines add to stock or take from it.
            modelBuilder.Entity<TransactionType>().HasData(
                new TransactionType { TransactionTypeId = 1, Name = "Receipt", Operator = "+" },
                new TransactionType { TransactionTypeId = 2, Name = "Issue", Operator = "-" });
            modelBuilder.Entity<Department>().HasData(
                new Department { DepartmentCode = 1, Name = "Main Store" },
                new Department { DepartmentCode = 2, Name = "Workshop" });
            modelBuilder.Entity<ItemCategory>().HasData(
                new ItemCategory { ItemCategoryId = 1, Name = "Hardware" });
            // Each item's Quantity is its starting stock and Rate is the price used for lines
            // entered with a zero rate.
            modelBuilder.Entity<ItemMaster>().HasData(
                new ItemMaster { ItemMasterId = 1, Name = "Bolt", Rate = 2.5m, Quantity = 100, DepartmentCode = 1 },
                new ItemMaster { ItemMasterId = 2, Name = "Nut", Rate = 1.25m, Quantity = 50, DepartmentCode = 2 });
        }
    }
}

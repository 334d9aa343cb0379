/*
 * Drives the material inward controller against an in-memory SQLite database that lives on one
 * open connection per test instance, and xUnit makes a new instance for each test, so every test
 * starts from the seeded rows. Vouchers are made through Create and lines through AddDetail, and
 * each result is read back through a fresh context, so nothing comes from a context's tracked
 * cache. Stock checks compare item 1's quantity with its seeded 100.
 */
using System.Text.Json;
using AppOne.Controllers;
using AppOne.Data;
using AppOne.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace AppOne.Tests
{
    // Each call gets a controller over a new context, as each request does in the program.
    public class MaterialInwardControllerTests : IDisposable
    {
        /// <summary>
        /// The in-memory database exists only while this connection stays open.
        /// </summary>
        private readonly SqliteConnection _connection = new SqliteConnection("DataSource=:memory:");

        public MaterialInwardControllerTests()
        {
            // Opened first, because EF closes a connection it opened itself, and closing it would
            // discard the schema.
            _connection.Open();
            NewContext().Database.EnsureCreated();
        }

        /// <summary>
        /// Closing the connection throws away this test's database.
        /// </summary>
        public void Dispose() => _connection.Dispose();

        private ApplicationDbContext NewContext() =>
            new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite(_connection).Options);

        private MaterialInwardController Controller() =>
            new MaterialInwardController(NewContext(), NullLogger<MaterialInwardController>.Instance);

        /// <summary>
        /// Reads the key EF writes back into the passed object when the controller saves it.
        /// </summary>
        private async Task<int> CreateVoucher(int transactionTypeId)
        {
            var master = new MaterialInwardMaster { TransactionTypeId = transactionTypeId, DepartmentCode = 1, Prefix = "MI", VoucherNumber = "1", Party = "Acme" };
            await Controller().Create(master);
            return master.MaterialInwardMasterId;
        }

        // Item 1 is seeded with rate 2.5 and 100 in stock in department 1.
        private static MaterialInwardDetail Line(int masterId, double rate) =>
            new MaterialInwardDetail { MaterialInwardMasterId = masterId, ItemCategoryId = 1, ItemMasterId = 1, DepartmentCode = 1, Quantity = 2, Rate = rate };

        [Fact]
        public async Task Index_ListsVouchersWithNamesAndLines()
        {
            // Rate 0 makes the line take the item's rate.
            await Controller().AddDetail(Line(await CreateVoucher(1), 0));

            // Index returns a list model whose header and line navigations are already loaded.
            var master = Assert.Single(Assert.IsType<List<MaterialInwardMaster>>(Assert.IsType<ViewResult>(await Controller().Index()).Model));
            Assert.Equal(("Receipt", "Main Store"), (master.TransactionType.Name, master.Department.Name));
            var line = Assert.Single(master.MaterialInwardDetails);
            Assert.Equal(("Hardware", "Bolt", "Main Store"), (line.ItemCategory.Name, line.ItemMaster.Name, line.Department.Name));
        }

        [Fact]
        public async Task Create_FillsEmptyPrefixAndMissingVoucherNumber()
        {
            // Prefix is empty and VoucherNumber is null, so both get defaults.
            var result = await Controller().Create(new MaterialInwardMaster { TransactionTypeId = 1, DepartmentCode = 1, Prefix = "" });

            Assert.Equal("Index", Assert.IsType<RedirectToActionResult>(result).ActionName);
            var saved = Assert.Single(NewContext().MaterialInwardMasters);
            Assert.Equal(("DefaultPrefix", "DefaultVoucher"), (saved.Prefix, saved.VoucherNumber));
        }

        [Fact]
        public async Task Edit_SavesBoundFields_RepostsStock_AndAnswersNotFound()
        {
            var id = await CreateVoucher(1);
            await Controller().AddDetail(Line(id, 0));
            // Switches the voucher from Receipt to Issue and moves it to department 2.
            var edited = new MaterialInwardMaster { MaterialInwardMasterId = id, TransactionTypeId = 2, DepartmentCode = 2, Prefix = "MI", VoucherNumber = "9", Party = "Beta" };

            // A route id that differs from the bound id answers NotFound.
            Assert.IsType<NotFoundResult>(await Controller().Edit(id + 1, edited));
            Assert.IsType<RedirectToActionResult>(await Controller().Edit(id, edited));
            var saved = Assert.Single(NewContext().MaterialInwardMasters);
            Assert.Equal((2, 2, "9", "Beta"), (saved.TransactionTypeId, saved.DepartmentCode, saved.VoucherNumber, saved.Party));
            // The Receipt line raised stock to 102; reposting as Issue undoes +2 to 100, then
            // applies -2, giving 98.
            Assert.Equal(98, NewContext().ItemMasters.Find(1).Quantity);
            // A null id and an id with no stored voucher both answer NotFound.
            Assert.IsType<NotFoundResult>(await Controller().Edit(null));
            Assert.IsType<NotFoundResult>(await Controller().Edit(99, new MaterialInwardMaster { MaterialInwardMasterId = 99, TransactionTypeId = 1, DepartmentCode = 1 }));
        }

        [Fact]
        public async Task Delete_RemovesVoucherWithItsLines_AndUndoesTheirStock()
        {
            var id = await CreateVoucher(1);
            await Controller().AddDetail(Line(id, 0));

            // The Receipt line raised stock to 102; deleting the voucher removes its lines and
            // brings stock back to 100.
            Assert.IsType<RedirectToActionResult>(await Controller().DeleteConfirmed(id));
            Assert.Empty(NewContext().MaterialInwardDetails);
            Assert.Empty(NewContext().MaterialInwardMasters);
            Assert.Equal(100, NewContext().ItemMasters.Find(1).Quantity);
            Assert.IsType<NotFoundResult>(await Controller().Delete(id));
        }

        /// <summary>
        /// Two lines of quantity 2 each give 100 + 2 + 2 = 104 for Receipt and 100 - 2 - 2 = 96 for
        /// Issue.
        /// </summary>
        [Theory]
        [InlineData(1, 104)]
        [InlineData(2, 96)]
        public async Task AddDetail_NumbersLines_TakesItemRate_AndMovesStock(int transactionTypeId, double stock)
        {
            var id = await CreateVoucher(transactionTypeId);
            // The first line's zero rate is replaced by 2.5; the second keeps its own rate of 3.
            await Controller().AddDetail(Line(id, 0));
            await Controller().AddDetail(Line(id, 3));

            var lines = NewContext().MaterialInwardDetails.OrderBy(d => d.SrNo).ToList();
            Assert.Equal(new[] { 1, 2 }, lines.Select(d => d.SrNo));
            Assert.Equal(new[] { 2.5, 3 }, lines.Select(d => d.Rate));
            // Amounts are 2 × 2.5 = 5 and 2 × 3 = 6.
            Assert.Equal(new[] { 5.0, 6 }, lines.Select(d => d.Amount));
            Assert.Equal(stock, NewContext().ItemMasters.Find(1).Quantity);
        }

        [Fact]
        public async Task GetItemRate_AnswersRate_OrNotFound()
        {
            // The rate comes back as an object with a single rate property.
            var json = Assert.IsType<JsonResult>(await Controller().GetItemRate(1));

            Assert.Equal("{\"rate\":2.5}", JsonSerializer.Serialize(json.Value));
            // An item id with no row answers NotFound.
            Assert.IsType<NotFoundResult>(await Controller().GetItemRate(99));
        }

        [Fact]
        public async Task DeleteDetail_RemovesTheLine_AndUndoesItsStock()
        {
            await Controller().AddDetail(Line(await CreateVoucher(1), 0));

            // The line's key is read through a fresh context, since AddDetail's object isn't kept.
            await Controller().DeleteDetail(NewContext().MaterialInwardDetails.Single().MaterialInwardDetailId);
            Assert.Empty(NewContext().MaterialInwardDetails);
            // Removing the Receipt line of 2 takes stock from 102 back to 100.
            Assert.Equal(100, NewContext().ItemMasters.Find(1).Quantity);
        }
    }
}

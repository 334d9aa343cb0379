/*
 * Records material inward vouchers, each a master row with a transaction type and department plus
 * numbered detail lines, and keeps item stock quantities in step with those lines. A line moves
 * its quantity into ItemMasters stock when its master's transaction type has operator "+", and out
 * of it for any other operator, null included. AddDetail posts that movement when a line is saved,
 * DeleteDetail and DeleteConfirmed reverse it after removing rows, and the Edit POST re-posts
 * every line when the operator switches between "+" and anything else. Stock changes run as raw
 * SQL after the entity save, not inside it.
 */
using AppOne.Data;
using AppOne.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System.Linq;

namespace AppOne.Controllers
{
    public class MaterialInwardController : Controller
    {
        /// <summary>
        /// Shared by every action, both for entity queries and for the raw stock updates run
        /// through its Database facade.
        /// </summary>
        private readonly ApplicationDbContext _context;
        /// <summary>
        /// Only AddDetail writes to this logger, recording the stock SQL and its row count.
        /// </summary>
        private readonly ILogger<MaterialInwardController> _logger;

        public MaterialInwardController(ApplicationDbContext context, ILogger<MaterialInwardController> logger)
        {
            _context = context;
            _logger = logger;
        }

        // GET: MaterialInward
        public async Task<IActionResult> Index()
        {
            // Three Include/ThenInclude pairs load each detail's category, item and department, so
            // the view can show every line of every master without further queries.
            var materialInwardMasters = await _context.MaterialInwardMasters
                .Include(m => m.TransactionType)
                .Include(m => m.Department)
                .Include(m => m.MaterialInwardDetails)
                .ThenInclude(d => d.ItemCategory)
                .Include(m => m.MaterialInwardDetails)
                .ThenInclude(d => d.ItemMaster)
                .Include(m => m.MaterialInwardDetails)
                .ThenInclude(d => d.Department)
                .ToListAsync();

            // Full lookup lists passed to the view alongside the masters.
            ViewBag.ItemCategories = await _context.ItemCategories.ToListAsync();
            ViewBag.ItemMasters = await _context.ItemMasters.ToListAsync();
            ViewBag.Departments = await _context.Departments.ToListAsync();

            return View(materialInwardMasters);
        }

        // GET: MaterialInward/Create
        public IActionResult Create()
        {
            // Lookup lists for the create form, loaded synchronously unlike the other actions.
            ViewBag.TransactionTypes = _context.TransactionTypes.ToList();
            ViewBag.Departments = _context.Departments.ToList();  // Fetch departments
            ViewBag.ItemCategories = _context.ItemCategories.ToList();  // Fetch item categories
            ViewBag.ItemMasters = _context.ItemMasters.ToList();  // Fetch item masters
            return View();
        }

        // POST: MaterialInward/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(MaterialInwardMaster materialInwardMaster)
        {
            // Initialize the Prefix with a default value if it is null or empty
            if (string.IsNullOrEmpty(materialInwardMaster.Prefix))
            {
                materialInwardMaster.Prefix = "DefaultPrefix";
            }

            // Initialize the VoucherNumber with a default value if it is null
            if (materialInwardMaster.VoucherNumber == null)
            {
                // Only null is replaced here, so an empty VoucherNumber string is saved as is,
                // while Prefix is also replaced when empty.
                materialInwardMaster.VoucherNumber = "DefaultVoucher";
            }

            // This action runs no stock update itself; stock changes only through AddDetail,
            // DeleteDetail, Edit and DeleteConfirmed.
            _context.MaterialInwardMasters.Add(materialInwardMaster);
            await _context.SaveChangesAsync();
            return RedirectToAction("Index", "MaterialInward");
        }


        // GET: MaterialInward/Edit/5
        public async Task<IActionResult> Edit(int? id)
        {
            if (id == null)
            {
                return NotFound();
            }

            // A missing id and an unknown id both give 404.
            var materialInwardMaster = await _context.MaterialInwardMasters
                .Include(m => m.TransactionType)
                .Include(m => m.Department)
                .FirstOrDefaultAsync(m => m.MaterialInwardMasterId == id);

            if (materialInwardMaster == null)
            {
                return NotFound();
            }

            ViewBag.TransactionTypes = await _context.TransactionTypes.ToListAsync();
            ViewBag.Departments = await _context.Departments.ToListAsync();
            return View(materialInwardMaster);
        }

        // POST: MaterialInward/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(int id, [Bind("MaterialInwardMasterId,TransactionTypeId,VoucherNumber,Date,Party,DepartmentCode,Prefix")] MaterialInwardMaster materialInwardMaster)
        {
            // The route id must match the posted key, otherwise 404.
            if (id != materialInwardMaster.MaterialInwardMasterId)
            {
                return NotFound();
            }

            // Read before the update, because after SaveChanges the row points at the new
            // transaction type; null when the master or its type is missing.
            var oldOperator = await _context.MaterialInwardMasters
                .Where(m => m.MaterialInwardMasterId == id)
                .Select(m => m.TransactionType.Operator)
                .FirstOrDefaultAsync();

            try
            {
                // Only the fields named in the Bind list are taken from the form before the master
                // is marked modified.
                _context.Update(materialInwardMaster);
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A row deleted meanwhile gives 404; any other concurrency conflict is rethrown.
                if (!MaterialInwardMasterExists(materialInwardMaster.MaterialInwardMasterId))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            // Re-post the lines when the operator changes
            var newOperator = (await _context.TransactionTypes.FindAsync(materialInwardMaster.TransactionTypeId))?.Operator;
            if ((oldOperator == "+") != (newOperator == "+"))
            {
                foreach (var detail in await _context.MaterialInwardDetails.Where(d => d.MaterialInwardMasterId == id).ToListAsync())
                {
                    // The first call reverses the line's old posting and the second applies it
                    // under the new operator; for quantity 5 going from "+" to "-", both subtract,
                    // lowering stock by 10 in all. Switching between two non-"+" operators moves
                    // nothing.
                    await MoveStockAsync(detail, oldOperator != "+");
                    await MoveStockAsync(detail, newOperator == "+");
                }
            }
            return RedirectToAction(nameof(Index));
        }

        // GET: MaterialInward/Delete/5
        public async Task<IActionResult> Delete(int? id)
        {
            if (id == null)
            {
                return NotFound();
            }

            // Loads the master the same way as the Edit GET for the confirmation page.
            var materialInwardMaster = await _context.MaterialInwardMasters
                .Include(m => m.TransactionType)
                .Include(m => m.Department)
                .FirstOrDefaultAsync(m => m.MaterialInwardMasterId == id);

            if (materialInwardMaster == null)
            {
                return NotFound();
            }

            return View(materialInwardMaster);
        }

        // POST: MaterialInward/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(int id)
        {
            // TransactionType and details are included because both are still needed after Remove
            // to reverse stock; the loaded objects stay in memory after SaveChanges.
            var materialInwardMaster = await _context.MaterialInwardMasters
                .Include(m => m.TransactionType)
                .Include(m => m.MaterialInwardDetails)
                .FirstOrDefaultAsync(m => m.MaterialInwardMasterId == id);

            if (materialInwardMaster == null)
            {
                return NotFound();
            }

            _context.MaterialInwardMasters.Remove(materialInwardMaster);
            await _context.SaveChangesAsync();

            // Undo the lines' stock movements
            if (materialInwardMaster.TransactionType != null)
            {
                // A "+" voucher has each line subtracted again, any other voucher has it added
                // back; nothing moves when the transaction type is null.
                foreach (var detail in materialInwardMaster.MaterialInwardDetails)
                {
                    await MoveStockAsync(detail, materialInwardMaster.TransactionType.Operator != "+");
                }
            }
            return RedirectToAction(nameof(Index));
        }

        private bool MaterialInwardMasterExists(int id)
        {
            // Only Edit's concurrency handler calls this synchronous existence check.
            return _context.MaterialInwardMasters.Any(e => e.MaterialInwardMasterId == id);
        }

        // The stock update that AddDetail runs, and that MoveStockAsync runs to undo or re-post it
        private const string AddStockSql = "UPDATE ItemMasters SET Quantity = Quantity + {0} WHERE ItemMasterId = {1} AND DepartmentCode = {2}";
        /// <summary>
        /// Placeholders {0}, {1} and {2} take quantity, item id and department code in that order,
        /// and ExecuteSqlRawAsync sends them as parameters. A line whose department code differs
        /// from the item row's updates zero rows and leaves stock unchanged.
        /// </summary>
        private const string RemoveStockSql = "UPDATE ItemMasters SET Quantity = Quantity - {0} WHERE ItemMasterId = {1} AND DepartmentCode = {2}";

        // Moves a line's quantity into (add) or out of the item's stock
        private Task<int> MoveStockAsync(MaterialInwardDetail detail, bool add)
        {
            // Returns the number of rows updated. Callers pass add as operator == "+" to post a
            // line and operator != "+" to undo it.
            return _context.Database.ExecuteSqlRawAsync(add ? AddStockSql : RemoveStockSql, detail.Quantity, detail.ItemMasterId, detail.DepartmentCode);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> AddDetail(MaterialInwardDetail detail)
        {
            var maxSrNo = await _context.MaterialInwardDetails
                .Where(d => d.MaterialInwardMasterId == detail.MaterialInwardMasterId)
                .MaxAsync(d => (int?)d.SrNo) ?? 0;
            detail.SrNo = maxSrNo + 1;

            // Ensure the rate is correctly assigned
            if (detail.Rate == 0)
            {
                // A zero rate is replaced by the item's current rate converted to double; for an
                // unknown item the rate stays 0 and so does the amount.
                var itemMaster = await _context.ItemMasters.FindAsync(detail.ItemMasterId);
                if (itemMaster != null)
                {
                    detail.Rate = (double)itemMaster.Rate;
                }
            }

            // Calculate the amount
            detail.Amount = detail.Quantity * detail.Rate;

            // The amount set above is quantity times rate, e.g. 4 × 12.5 = 50. The line is saved
            // before the stock update, so it stays saved with no stock movement when the master or
            // its transaction type is missing.
            _context.MaterialInwardDetails.Add(detail);
            await _context.SaveChangesAsync();

            // Update stock quantity based on the transaction type
            var materialInwardMaster = await _context.MaterialInwardMasters
                .Include(m => m.TransactionType)
                .FirstOrDefaultAsync(m => m.MaterialInwardMasterId == detail.MaterialInwardMasterId);

            if (materialInwardMaster != null)
            {
                var transactionType = materialInwardMaster.TransactionType;
                if (transactionType != null)
                {
                    // Same rule as MoveStockAsync: "+" adds, any other operator subtracts.
                    string updateSql = transactionType.Operator == "+" ? AddStockSql : RemoveStockSql;

                    _logger.LogInformation($"Executing SQL: {updateSql} with parameters Quantity={detail.Quantity}, ItemMasterId={detail.ItemMasterId}, DepartmentCode={detail.DepartmentCode}");
                    var rowsAffected = await _context.Database.ExecuteSqlRawAsync(updateSql, detail.Quantity, detail.ItemMasterId, detail.DepartmentCode);
                    // Zero here means no ItemMasters row matched both the item id and the
                    // department code.
                    _logger.LogInformation($"{rowsAffected} rows updated.");
                }
            }

            return RedirectToAction("Index");
        }
        // GET: GetItemRate
        public async Task<IActionResult> GetItemRate(int itemId)
        {
            // Returns the item's rate as JSON { rate }, the same rate AddDetail falls back to when
            // the posted rate is 0; unknown ids give 404.
            var itemMaster = await _context.ItemMasters.FindAsync(itemId);
            if (itemMaster == null)
            {
                return NotFound();
            }

            return Json(new { rate = itemMaster.Rate });
        }

        // DeleteDetail
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteDetail(int id)
        {
            // An unknown id is ignored and still redirects to Index.
            var detail = await _context.MaterialInwardDetails.FindAsync(id);
            if (detail != null)
            {
                _context.MaterialInwardDetails.Remove(detail);
                await _context.SaveChangesAsync();

                // Undo the line's stock movement
                var transactionType = await _context.MaterialInwardMasters
                    .Where(m => m.MaterialInwardMasterId == detail.MaterialInwardMasterId)
                    .Select(m => m.TransactionType)
                    .FirstOrDefaultAsync();
                // The removed detail still holds its quantity, item and department in memory, so
                // its movement can be reversed: a "+" voucher has the quantity subtracted, any
                // other has it added back, and nothing moves when the master or its type is gone.
                if (transactionType != null)
                {
                    await MoveStockAsync(detail, transactionType.Operator != "+");
                }
            }
            return RedirectToAction("Index");
        }
    }
}

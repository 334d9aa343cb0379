/*
 * One line of a voucher, tied to its header by MaterialInwardMasterId and to a category, an item
 * and a department. SrNo counts lines within a voucher from 1, and Amount is Quantity times Rate,
 * so 2 at 2.5 gives 5.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace AppOne.Models
{
    public class MaterialInwardDetail
    {
        public int MaterialInwardDetailId { get; set; }
        public int MaterialInwardMasterId { get; set; }
        public int SrNo { get; set; }
        public int ItemCategoryId { get; set; }
        public int ItemMasterId { get; set; }
        public int DepartmentCode { get; set; }
        public double Quantity { get; set; }
        public double Rate { get; set; }
        public double Amount { get; set; }

        public ItemCategory ItemCategory { get; set; }
        public ItemMaster ItemMaster { get; set; }
        /// <summary>
        /// The attribute pairs this navigation with DepartmentCode, which EF's naming conventions
        /// would not match on their own.
        /// </summary>
        [ForeignKey(nameof(DepartmentCode))]
        public Department Department { get; set; }
    }
}

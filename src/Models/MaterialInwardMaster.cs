/*
 * Voucher header whose transaction type decides whether its lines add to or take from item stock,
 * with the lines themselves in MaterialInwardDetails. An empty Prefix or missing VoucherNumber is
 * filled with a default when the voucher is created.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace AppOne.Models
{
    public class MaterialInwardMaster
    {
        public int MaterialInwardMasterId { get; set; }
        public int TransactionTypeId { get; set; }
        public string Prefix { get; set; }
        public string VoucherNumber { get; set; }
        public DateTime Date { get; set; }
        public string Party { get; set; }
        public int DepartmentCode { get; set; }

        public TransactionType TransactionType { get; set; }
        /// <summary>
        /// DepartmentCode is named explicitly because EF conventions would not pair it with this
        /// navigation.
        /// </summary>
        [ForeignKey(nameof(DepartmentCode))]
        public Department Department { get; set; }
        public List<MaterialInwardDetail> MaterialInwardDetails { get; set; }
    }
}

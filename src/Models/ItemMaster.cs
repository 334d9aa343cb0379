/*
 * Stock item whose Rate fills zero-rate lines and whose Quantity is running stock.
 */
namespace AppOne.Models
{
    public class ItemMaster
    {
        public int ItemMasterId { get; set; }
        public string Name { get; set; }
        public decimal Rate { get; set; }
        public double Quantity { get; set; }
        public int DepartmentCode { get; set; }
    }
}

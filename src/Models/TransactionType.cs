/*
 * Transaction type lookup; Operator "+" adds line quantities to stock, "-" subtracts them.
 */
namespace AppOne.Models
{
    public class TransactionType
    {
        public int TransactionTypeId { get; set; }
        public string Name { get; set; }
        public string Operator { get; set; }
    }
}

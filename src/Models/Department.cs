/*
 * Department lookup; [Key] is needed because DepartmentCode doesn't follow EF's key naming.
 */
using System.ComponentModel.DataAnnotations;

namespace AppOne.Models
{
    public class Department
    {
        [Key]
        public int DepartmentCode { get; set; }
        public string Name { get; set; }
    }
}

/*
 * Builds Customer objects from rows that give each customer's ID and name.
 */
using System.Collections.Generic;
using System.Data;
using Models;

namespace DataLayer
{
    public class Customers : BaseClass
    {
        /// <summary>
        /// The webshops (customers) a category is shown on.
        /// </summary>
        public List<Customer> ProcessCategoryDataRows(IEnumerable<DataRow> rows)
        {
            List<Customer> customers = new List<Customer>();
            foreach (DataRow row in rows)
            {
                // CustomerID must be a non-NULL int column or the cast throws. A NULL name becomes
                // an empty string rather than null.
                customers.Add(new Customer
                {
                    CustomerID = (int)row["CustomerID"],
                    Name = row["CustomerName"].ToString()
                });
            }
            return customers;
        }
    }
}

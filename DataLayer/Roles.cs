using System.Collections.Generic;
using System.Data;
using Models;

namespace DataLayer
{
    public class Roles : BaseClass
    {
        /// <summary>
        /// Processes the Roles of the related DataRows
        /// </summary>
        /// <param name="rows">DataRows containing Roles related to user</param>
        /// <returns>List of Roles</returns>
        public List<Role> ProcessDataRows(IEnumerable<DataRow> rows)
        {
            List<Role> roles = new List<Role>();

            foreach (DataRow dr in rows)
            {
                Role role = new Role()
                {
                    Code = dr["Code"].ToString()
                };

                roles.Add(role);
            }

            return roles;
        }
    }
}

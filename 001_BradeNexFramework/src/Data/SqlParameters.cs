/*
 * Map from parameter names to values. The SQLite helpers bind each entry onto a command with
 * AddWithValue.
 */
using System.Collections.Generic;

namespace BradeNex.Framework.Data
{
    public class SqlParameters : Dictionary<string, object>
    {
        public SqlParameters() : base()
        {
        }
    }
}

/*
 * Holds an empty DataTable with two string columns, COLBLOCK and COLBLOCKDATA, created by the
 * constructor for block rows.
 */
using System.Data;

namespace solvilia
{
    public class ISO15693ReadBlock
    {
        public DataTable mReadBlockDataTable;

        public ISO15693ReadBlock()
        {
            mReadBlockDataTable = new DataTable();

            mReadBlockDataTable.Columns.Add("COLBLOCK", typeof(string));
            mReadBlockDataTable.Columns.Add("COLBLOCKDATA", typeof(string));
        }
    }
}

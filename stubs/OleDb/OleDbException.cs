// Stand-in for System.Data.OleDb (Windows-only): every error of the SQLite engine behind the
// stand-in surfaces as an OleDbException carrying the engine's message.
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbException : DbException
    {
        internal OleDbException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

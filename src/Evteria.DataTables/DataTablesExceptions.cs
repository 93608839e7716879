/*
 * Single exception type for the library. It carries a message and an error-code enum value, which
 * callers read through ErrorCode to tell failures apart instead of matching message text.
 */
using System;

namespace Evteria.DataTables
{
    public class DataTablesExceptions : Exception
    {
        public enum DataTablesException
        {
            UnexpectedError,
            ValueIsReadOnly,
            StringIsTooLong,
            NumIsOutOfMinMaxRange,
            ValueTypeMisMatch,
            ReadTablesStructuresFailed,
            OperantionNotValid,
            PcPlcTablesStructureMismatch,
            InvalidPlcObject,
            CorruptedFile,
            FileIOException,
            WrongStringFormat,
            None,
            AccessDenied
        }

        /// <summary>
        /// The only constructor always overwrites this, so None here is just the field's initial
        /// value.
        /// </summary>
        DataTablesException _errCode = DataTablesException.None;

        public DataTablesExceptions(string pExceptionMsg, DataTablesException pErrCode)
            : base(pExceptionMsg)
        {
            this._errCode = pErrCode;
        }

        public DataTablesException ErrorCode
        {
            get { return _errCode; }
        }
    }
}

// Stand-in for the maker's licence client (RegSys4) and its licence server: the error the client reports.
using System;

namespace Ralbevel.Registration.RegSys4
{
    public class RegSys4Exception : Exception
    {
        public enum REGSYS4_ERRORCODES
        {
            LICENSE_ALREADY_EXISTS,
            NO_INTERNET_CONNECTION,
            MAX_REGISTRATIONS_EXCEEDED
        }

        public RegSys4Exception(REGSYS4_ERRORCODES error, string message) : base(message)
        {
            Error = error;
        }

        public REGSYS4_ERRORCODES Error { get; }
    }
}

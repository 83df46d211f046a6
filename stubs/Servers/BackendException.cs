// Stand-in for the Jalvorix team backend: an error answered as a GraphQL error whose message starts with the
// backend's error code (e.g. "300.003" project not found, "Not Authorized").
using System;

namespace Stubs.Servers
{
    public class BackendException : Exception
    {
        public BackendException(string code, string detail) : base($"{code}: {detail}")
        {
        }
    }
}

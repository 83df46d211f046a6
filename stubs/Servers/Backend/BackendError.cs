// Part of the backend stand-in (the Jalvorix AppSync GraphQL APIs): an error an operation answers with; its message goes
// to the response's "errors" as the real backend words it (e.g. "Not Authorized to access …", "300.003 Project not found").
using System;

namespace Stubs.Servers.Backend
{
    public class BackendError : Exception
    {
        public BackendError(string message) : base(message)
        {
        }
    }
}

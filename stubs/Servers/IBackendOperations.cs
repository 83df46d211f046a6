// Part of the backend stand-in (the Jalvorix AppSync GraphQL APIs): a group of operations. Every non-abstract class of
// this assembly implementing it is created by each BackendServer, which calls Register so that the group adds its
// queries, mutations and subscriptions (handlers keyed by the GraphQL field name) and keeps its own data.
namespace Stubs.Servers
{
    public interface IBackendOperations
    {
        void Register(BackendServer server);
    }
}

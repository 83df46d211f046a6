// Part of the backend stand-in (the Jalvorix AppSync GraphQL APIs): the motion-library API, and Algolia's query route
// for its search indices: publishers,
// assets, team carts, checkout against the team's balance, orders and the items each team owns. Assets, publishers
// and balances come only from a test's own calls (AddOrganization, AddMotionAsset, SetTeamBalance, TopUpTeamAccount,
// which the team's onTopUpTeamAccount subscriptions receive); a team starts with no balance and owns nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs.Servers
{
    public sealed class MotionLibraryOperations : IBackendOperations
    {
        private BackendServer _server;
        private readonly List<JObject> _organizations = new List<JObject>();
        private readonly List<JObject> _assets = new List<JObject>();
        private readonly List<JObject> _carts = new List<JObject>();
        private readonly List<JObject> _orders = new List<JObject>();
        private readonly List<JObject> _entitlements = new List<JObject>();

        public void AddOrganization(string id, string name)
        {
            lock (Teams.Lock)
            {
                _organizations.Add(new JObject { ["id"] = id, ["name"] = name });
            }
        }

        /// <summary>Adds an asset to the catalogue; its price category's id is its price tier (e.g. "Free", "Standard").</summary>
        public void AddMotionAsset(string id, string title, string organizationId, string priceTier, int priceUsd, DateTime createdAt,
            IEnumerable<string> categories, string actorGender = "Male", bool isLooping = false)
        {
            lock (Teams.Lock)
            {
                _assets.Add(new JObject
                {
                    ["id"] = id,
                    ["title"] = title,
                    ["categories"] = new JArray(categories),
                    ["sub_categories"] = new JArray(),
                    ["basic_motions"] = new JArray(),
                    ["organization"] = new JObject { ["id"] = organizationId, ["name"] = OrganizationName(organizationId) },
                    ["price_category"] = new JObject { ["id"] = priceTier, ["price_usd"] = priceUsd },
                    ["actor_gender"] = actorGender,
                    ["is_looping"] = isLooping,
                    ["fps"] = 60,
                    ["start_frame"] = 0,
                    ["end_frame"] = 100,
                    ["created_at"] = createdAt
                });
            }
        }

        public void SetTeamBalance(string teamId, float balanceUsd)
        {
            lock (Teams.Lock)
            {
                Teams.GetTeam(teamId).balance = balanceUsd;
            }
        }

        /// <summary>
        /// Tops the team's balance up as the account website's payment does (a test's own call), through the mutation
        /// topUpTeamAccount, so that the subscriptions onTopUpTeamAccount of the team receive it.
        /// </summary>
        public void TopUpTeamAccount(string teamId, float amountUsd)
        {
            _server.Execute("mutation($team_id: ID!, $amount_usd: Float!) { topUpTeamAccount(team_id: $team_id, amount_usd: $amount_usd) { new_balance_usd } }",
                new JObject { ["team_id"] = teamId, ["amount_usd"] = amountUsd });
        }

        public void Register(BackendServer server)
        {
            _server = server;
            server.Query("listOrganizations", Handler((args, userId) => new JArray(_organizations)));
            server.Query("getMotionAssets", Handler((args, userId) => new JArray(_assets.Where(a => args["ids"].Any(id => id.ToString() == a["id"].ToString())))));
            server.Query("listTeamItemEntitlements", Handler((args, userId) => new JArray(_entitlements.Where(e => e["team_id"].ToString() == Teams.MemberTeam(args, userId).id))));
            server.Query("getTeamAccountBalance", Handler((args, userId) => Teams.MemberTeam(args, userId).balance));
            server.Query("getUserTeamCart", Handler((args, userId) => (JToken)ActiveCart(Teams.MemberTeam(args, userId).id, userId) ?? JValue.CreateNull()));
            server.Mutation("createTeamCart", Handler((args, userId) => CreateCart(Teams.MemberTeam(args, userId).id, userId)));
            server.Mutation("addTeamCartItem", Handler((args, userId) => AddCartItem(UserCart(args, userId), Teams.MemberTeam(args, userId).id, args["product_id"].ToString())));
            server.Mutation("removeCartItem", Handler((args, userId) => RemoveCartItems(UserCart(args, userId), args["product_id"].ToString())));
            server.Mutation("emptyCart", Handler((args, userId) => RemoveCartItems(UserCart(args, userId), null)));
            server.Mutation("checkoutV2", Handler((args, userId) => Checkout((JObject)args["input"], userId)));
            server.Mutation("topUpTeamAccount", request => TopUp(request.Arguments));
            server.Subscription("onTopUpTeamAccount", "topUpTeamAccount");
            server.Route("/1/indexes/", (path, body) => Search(Uri.UnescapeDataString(path.Split('/')[3]), body));
        }

        private TeamOperations Teams => _server.Operations<TeamOperations>();

        private Func<FieldRequest, JToken> Handler(Func<JObject, string, JToken> handler) => request => Teams.Handler(handler)(request);

        /// <summary>
        /// Algolia's query route for the indices "motion_library" and "team_library" and their sorting replicas
        /// ("…_PriceAscending" etc.): text query over titles and categories, AND-of-OR facet filters, facet counts
        /// over the matching records, and pages.
        /// </summary>
        public JObject Search(string indexName, JObject query)
        {
            lock (Teams.Lock)
            {
                // Each query word must occur, ignoring case, inside the title or inside a
                // category. Algolia instead matches word prefixes in its searchable attributes
                // with typo tolerance and orders hits by relevance, while these hits keep
                // catalogue order unless a sorting is named.
                var words = (query["query"]?.ToString() ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var records = _assets.Select(SearchRecord)
                    .Where(r => words.All(w => r["title"].ToString().Contains(w, StringComparison.OrdinalIgnoreCase)
                                               || r["categories"].Any(c => c.ToString().Contains(w, StringComparison.OrdinalIgnoreCase))))
                    .Where(r => (query["facetFilters"] as JArray ?? new JArray()).All(group => group.Any(filter => Matches(r, filter.ToString()))))
                    .ToList();
                // Both indices serve the same records, unlike Algolia's separate indices. A
                // replica's sorting is the text after the second underscore, so
                // "team_library_PriceDescending" sorts by price_usd descending. For
                // "motion_library" the lookup finds no second underscore and yields the whole
                // name, which no case matches, so the records stay unsorted.
                records = Sort(records, indexName.Contains('_') ? indexName.Substring(indexName.IndexOf('_', indexName.IndexOf('_') + 1) + 1) : "").ToList();

                var hitsPerPage = query["hitsPerPage"]?.Value<int>() ?? 20;
                var page = query["page"]?.Value<int>() ?? 0;
                var facets = new JObject();
                // Algolia reads "*" as a request for every facet, but here it is taken as an
                // attribute name that no record has, so its counts stay empty. Counts come in
                // order of first appearance with no limit, whereas Algolia sorts them by count and
                // returns at most maxValuesPerFacet values.
                foreach (var facet in query["facets"] as JArray ?? new JArray())
                {
                    var counts = new JObject();
                    foreach (var value in records.SelectMany(r => Values(r, facet.ToString())).GroupBy(v => v))
                    {
                        counts[value.Key] = value.Count();
                    }
                    facets[facet.ToString()] = counts;
                }
                // Algolia's response also carries fields this one lacks, such as processingTimeMS
                // and each hit's _highlightResult.
                return new JObject
                {
                    ["hits"] = new JArray(records.Skip(page * hitsPerPage).Take(hitsPerPage)),
                    ["nbHits"] = records.Count,
                    ["page"] = page,
                    ["nbPages"] = (records.Count + hitsPerPage - 1) / hitsPerPage,
                    ["hitsPerPage"] = hitsPerPage,
                    ["query"] = query["query"],
                    ["facets"] = facets
                };
            }
        }

        private JObject SearchRecord(JObject asset)
        {
            var created = asset["created_at"].Value<DateTime>().ToOADate();
            return new JObject
            {
                ["objectID"] = asset["id"],
                ["title"] = asset["title"],
                ["categories"] = asset["categories"],
                ["sub_categories"] = asset["sub_categories"],
                ["publisher"] = asset["organization"]["name"],
                ["organization"] = asset["organization"]["id"],
                ["actor_gender"] = asset["actor_gender"],
                ["is_looping"] = asset["is_looping"],
                ["price_tier"] = asset["price_category"]["id"],
                ["price_category"] = asset["price_category"]["id"],
                ["price_usd"] = asset["price_category"]["price_usd"],
                ["fps"] = asset["fps"],
                ["start_frame"] = asset["start_frame"],
                ["end_frame"] = asset["end_frame"],
                ["created_at"] = created,
                ["updated_at"] = created,
                [TeamsFacet] = new JArray(_entitlements.Where(e => e["item_id"].ToString() == asset["id"].ToString()).Select(e => e["team_id"]))
            };
        }

        private const string TeamsFacet = "team_ids";

        private static IEnumerable<string> Values(JObject record, string attribute)
        {
            var value = record[attribute];
            return value is JArray array ? array.Select(v => v.ToString()) : value == null ? Enumerable.Empty<string>() : new[] { value.Type == JTokenType.Boolean ? value.ToString().ToLowerInvariant() : value.ToString() };
        }

        private static bool Matches(JObject record, string filter)
        {
            var separator = filter.IndexOf(':');
            // Algolia reads a value starting with "-" as a negation, as in "price_tier:-Free".
            // Here the value is compared literally, so such a filter matches only a record whose
            // value itself begins with the dash.
            return separator > 0 && Values(record, filter.Substring(0, separator)).Contains(filter.Substring(separator + 1), StringComparer.OrdinalIgnoreCase);
        }

        private static IEnumerable<JObject> Sort(List<JObject> records, string sorting)
        {
            return sorting switch
            {
                "DateCreatedAscending" => records.OrderBy(r => (double)r["created_at"]),
                "DateCreatedDescending" => records.OrderByDescending(r => (double)r["created_at"]),
                "PriceAscending" => records.OrderBy(r => (int)r["price_usd"]),
                "PriceDescending" => records.OrderByDescending(r => (int)r["price_usd"]),
                "NameAscending" => records.OrderBy(r => r["title"].ToString(), StringComparer.OrdinalIgnoreCase),
                "NameDescending" => records.OrderByDescending(r => r["title"].ToString(), StringComparer.OrdinalIgnoreCase),
                _ => records
            };
        }

        private string OrganizationName(string organizationId)
        {
            return _organizations.FirstOrDefault(o => o["id"].ToString() == organizationId)?["name"]?.ToString();
        }

        private JObject ActiveCart(string teamId, string userId)
        {
            return _carts.FirstOrDefault(c => c["team_id"].ToString() == teamId && c["user_id"].ToString() == userId && (bool)c["active"]);
        }

        private JObject CreateCart(string teamId, string userId)
        {
            var cart = ActiveCart(teamId, userId);
            if (cart == null)
            {
                cart = new JObject { ["cart_id"] = Guid.NewGuid().ToString(), ["team_id"] = teamId, ["user_id"] = userId, ["item_lines"] = new JArray(), ["active"] = true };
                _carts.Add(cart);
            }
            return cart;
        }

        private JObject UserCart(JObject args, string userId)
        {
            return _carts.FirstOrDefault(c => c["cart_id"].ToString() == args["cart_id"]?.ToString() && c["user_id"].ToString() == userId && (bool)c["active"])
                   ?? throw new BackendException("300.006", $"Cart {args["cart_id"]} not found");
        }

        private JObject AddCartItem(JObject cart, string teamId, string productId)
        {
            var asset = _assets.FirstOrDefault(a => a["id"].ToString() == productId) ?? throw new BackendException("300.005", $"Asset {productId} not found");
            if (cart["team_id"].ToString() != teamId)
            {
                throw new BackendException("Not Authorized", $"The cart belongs to another team");
            }
            var lines = (JArray)cart["item_lines"];
            if (lines.All(l => l["id"].ToString() != productId))
            {
                lines.Add(asset.DeepClone());
            }
            return cart;
        }

        private static JObject RemoveCartItems(JObject cart, string productId)
        {
            var lines = (JArray)cart["item_lines"];
            foreach (var line in lines.Where(l => productId == null || l["id"].ToString() == productId).ToList())
            {
                line.Remove();
            }
            return cart;
        }

        /// <summary>The top-up paid in and the team's new balance; the team's id beside them, which the subscriptions filter on.</summary>
        private JObject TopUp(JObject args)
        {
            lock (Teams.Lock)
            {
                var team = Teams.GetTeam(args["team_id"].ToString());
                team.balance += (float)args["amount_usd"];
                return new JObject
                {
                    ["team_id"] = team.id,
                    ["top_up"] = new JObject { ["team_id"] = team.id, ["amount_usd"] = args["amount_usd"], ["status"] = "succeeded", ["created_at"] = DateTime.UtcNow },
                    ["new_balance_usd"] = team.balance
                };
            }
        }

        /// <summary>Buys the cart's items the team does not own yet, paid from the team's balance; refused if it is short.</summary>
        private JObject Checkout(JObject input, string userId)
        {
            var team = Teams.MemberTeam(input, userId);
            if (team.roles[userId] == "viewer")
            {
                throw new BackendException("Not Authorized", $"Viewers cannot purchase");
            }
            var cart = UserCart(input, userId);
            var owned = _entitlements.Where(e => e["team_id"].ToString() == team.id).Select(e => e["item_id"].ToString()).ToHashSet();
            var toBuy = cart["item_lines"].Where(l => !owned.Contains(l["id"].ToString())).ToList();
            var total = toBuy.Sum(l => (int)l["price_category"]["price_usd"]);
            if (total > team.balance)
            {
                throw new BackendException("Insufficient balance", $"The cart costs ${total}, the team has ${team.balance}");
            }
            team.balance -= total;
            var order = new JObject
            {
                ["order_id"] = Guid.NewGuid().ToString(),
                ["team_id"] = team.id,
                ["user_id"] = userId,
                ["status"] = "COMPLETED",
                ["total_usd"] = total,
                ["item_lines"] = new JArray(toBuy.Select(l => new JObject { ["id"] = l["id"] }))
            };
            _orders.Add(order);
            foreach (var line in toBuy)
            {
                _entitlements.Add(new JObject { ["team_id"] = team.id, ["item_id"] = line["id"], ["order_id"] = order["order_id"], ["status"] = "ACTIVE" });
            }
            cart["active"] = false;
            cart["order_id"] = order["order_id"];
            return order;
        }
    }
}

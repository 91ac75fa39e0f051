// Stand-in for the game's web service and asset CDN: the endpoints, each computed from the in-memory
// state and the request.
using System.Security.Cryptography;

namespace Portal
{
    public partial class PortalServer
    {
        static readonly string[] leaderboards = { "world", "continent", "country", "friend", "best_score", "best_multiplier", "best_flies", "best_frogs" };

        Dictionary<string, Func<Req, object>> handlers;
        /// <summary>Player session → player id (players/login, players/create, seeded sessions).</summary>
        readonly Dictionary<string, int> playerSessions = new Dictionary<string, int>();
        /// <summary>Portal user session → user id and expiry (users/login).</summary>
        readonly Dictionary<string, (int user, DateTime expires)> userSessions = new Dictionary<string, (int, DateTime)>();
        /// <summary>Game token → player id (players/get_lobby_data).</summary>
        readonly Dictionary<string, int> gameTokens = new Dictionary<string, int>();
        /// <summary>The sub-server that last reported, or null.</summary>
        object subServer;

        void Seed()
        {
            foreach (var p in state.players)
            {
                if (!string.IsNullOrEmpty(p.session)) playerSessions[p.session] = p.id;
            }
            handlers = new Dictionary<string, Func<Req, object>>
            {
                ["general/get_version"] = r => new { data = state.version },
                ["general/get_ip_address"] = r => new { data = r.Ip },
                ["general/get_geo_data"] = GeoData,
                ["general/get_best_sub_server"] = r => new { data = subServer },
                ["general/update_sub_server"] = UpdateSubServer,
                ["users/login"] = UserLogin,
                ["users/logout"] = r => { userSessions.Remove(r.Str("user_session") ?? string.Empty); return new { }; },
                ["users/authenticate"] = r => new { data = UserOf(r) != null },
                ["players/authenticate_new"] = r => new { playerSession = r.Str("playerSession"), gameCount = RoundsOf(PlayerOf(r).id).Count },
                ["players/friends"] = r => new { data = FriendIds(PlayerOf(r).id) },
                ["players/get_ai_players"] = r => { RequireUser(r); return new { data = state.players.Where(p => p.ai).Select(PlayerJson).ToList() }; },
                ["players/get_by_token_new"] = r => new { data = PlayerJson(ByToken(r)) },
                ["players/get_by_token"] = ByTokenWithFrog,
                ["players/create_stats"] = CreateStats,
                ["countries"] = r => new { data = state.countries.Select(c => new { c.id, c.continentId, c.name, c.code, c.flag }).ToList() },
                ["continents"] = r => new { data = state.continents.Select(c => new { c.id, c.name, c.code }).ToList() },
                ["players/get_game_list"] = GameList,
                ["players/create"] = CreatePlayer,
                ["players/login"] = PlayerLogin,
                ["players/get_lobby_data"] = LobbyData,
                ["players/buy_frog"] = BuyFrog,
                ["players/get_profile"] = Profile,
                ["players/get_game_detail"] = GameDetail,
                ["players/search"] = Search,
            };
            foreach (string kind in leaderboards)
            {
                handlers["players/get_" + kind + "_leaderboard"] = r => Leaderboard(r, kind);
            }
        }

        /// <summary>The frogs bundle lists the frogs' asset names; other bundles do not exist.</summary>
        string Bundle(string name)
        {
            if (name != "frogs") return null;
            lock (gate) return string.Join("\n", state.frogs.Select(f => f.frogAssetName).Distinct()) + "\n";
        }

        #region general, users
        object GeoData(Req r)
        {
            string ip = r.Str("ipAddress") ?? r.Ip;
            var g = state.geo.FirstOrDefault(x => x.ip == ip) ?? throw new Fail("No geo data for the address " + ip);
            var c = state.countries.FirstOrDefault(x => x.id == g.countryId);
            var ct = state.continents.FirstOrDefault(x => x.id == c?.continentId);
            return new
            {
                data = new
                {
                    ip, continent_code = ct?.code, country_code = c?.code, country_code3 = c?.code3, country_name = c?.name,
                    g.region, g.city, g.postal_code, g.latitude, g.longitude, g.dma_code, g.area_code,
                },
            };
        }

        /// <summary>The address is the caller's; the caller sends no port, so port is null unless given.</summary>
        object UpdateSubServer(Req r)
        {
            RequireUser(r);
            subServer = new { ipAddress = r.Ip, port = r.Str("port") == null ? (int?)null : r.Int("port"), region = r.Str("region"), peerCount = r.Int("peerCount") };
            return new { };
        }

        object UserLogin(Req r)
        {
            var u = state.users.FirstOrDefault(x => x.username == r.Str("username") && x.password == r.Str("password"))
                ?? throw new Fail("Wrong username or password");
            int days = r.Int("sessionDays");
            string session = Token();
            userSessions[session] = (u.id, DateTime.UtcNow.AddDays(days > 0 ? days : 1));
            return new { session };
        }

        UserRec UserOf(Req r)
        {
            string s = r.Str("user_session");
            if (s == null || !userSessions.TryGetValue(s, out var entry) || entry.expires < DateTime.UtcNow) return null;
            return state.users.FirstOrDefault(u => u.id == entry.user);
        }

        void RequireUser(Req r)
        {
            if (UserOf(r) == null) throw new Fail("Invalid user session: log in first");
        }
        #endregion

        #region players: sessions and tokens
        PlayerRec Player(int id)
        {
            return state.players.FirstOrDefault(p => p.id == id);
        }

        PlayerRec PlayerOf(Req r)
        {
            string s = r.Str("playerSession");
            if (s != null && playerSessions.TryGetValue(s, out int id)) return Player(id);
            throw new Fail("Invalid player session");
        }

        PlayerRec ByToken(Req r)
        {
            RequireUser(r);
            string t = r.Str("gameToken");
            if (t != null && gameTokens.TryGetValue(t, out int id)) return Player(id);
            throw new Fail("Invalid game token");
        }

        object ByTokenWithFrog(Req r)
        {
            var p = ByToken(r);
            var f = state.frogs.FirstOrDefault(x => x.id == r.Int("frogId")) ?? throw new Fail("Unknown frog");
            if (!p.frogs.Contains(f.id)) throw new Fail("You do not own this frog");
            return new { data = PlayerJson(p), frogAssetName = f.frogAssetName };
        }

        object CreatePlayer(Req r)
        {
            string name = r.Str("playername")?.Trim();
            if (string.IsNullOrEmpty(name)) throw new Fail("Please enter a player name");
            // The country is the caller's by the geo table, else the first country.
            var g = state.geo.FirstOrDefault(x => x.ip == r.Ip);
            var c = state.countries.FirstOrDefault(x => x.id == g?.countryId) ?? state.countries.First();
            var p = new PlayerRec
            {
                id = state.players.Max(x => x.id) + 1,
                playername = name,
                dateCreated = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                lastIpAddress = r.Ip,
                country = c.id,
                continent = c.continentId,
                frogs = state.frogs.Where(f => f.coins == 0 && !f.limited).Select(f => f.id).ToList(),
            };
            state.players.Add(p);
            return new { playerSession = NewPlayerSession(p), data = PlayerJson(p) };
        }

        object PlayerLogin(Req r)
        {
            string user = r.Str("username"), password = r.Str("password");
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password)) throw new Fail("Please enter your username and password");
            var p = state.players.FirstOrDefault(x => !x.ai && x.username == user && x.password == password)
                ?? throw new Fail("Wrong username or password");
            return new { playerSession = NewPlayerSession(p) };
        }

        string NewPlayerSession(PlayerRec p)
        {
            string s = Token();
            playerSessions[s] = p.id;
            return s;
        }

        static string Token()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        List<int> FriendIds(int id)
        {
            return state.friends.Where(f => f.Contains(id)).Select(f => f[0] == id ? f[1] : f[0]).Distinct().ToList();
        }
        #endregion

        #region players: lobby, frogs, search
        object LobbyData(Req r)
        {
            var p = PlayerOf(r);
            string token = Token();
            gameTokens[token] = p.id;
            var today = RoundsOf(p.id).Where(x => x.time.Date == DateTime.UtcNow.Date).ToList();
            var quests = state.quests.Select(q =>
            {
                double v = q.calculation switch
                {
                    "points" => Best(today, x => x.points),
                    "flies" => today.Sum(x => x.flies),
                    "frogs" => today.Sum(x => x.frogs),
                    "games" => today.Count,
                    _ => 0,
                };
                return new { q.id, q.description, q.calculation, q.value, playerValue = v, rewarded = v >= q.value };
            }).ToList();
            return new
            {
                data = new
                {
                    player = PlayerJson(p),
                    frogs = state.frogs.Select(f => FrogJson(f, p)).ToList(),
                    quests,
                    questsTimeLeft = (int)(DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow).TotalSeconds,
                    rewards = state.rewards.Where(x => x.playerId == p.id).Select(x => new { x.id, x.playerId, x.topline, x.bottomline, x.resourcePath }).ToList(),
                    gameToken = token,
                },
            };
        }

        object BuyFrog(Req r)
        {
            var p = PlayerOf(r);
            var f = state.frogs.FirstOrDefault(x => x.id == r.Int("frogId")) ?? throw new Fail("Unknown frog");
            if (p.frogs.Contains(f.id)) throw new Fail("You already own " + f.name);
            if (f.limited) throw new Fail(f.name + " is limited and cannot be bought");
            if (p.coins < f.coins) throw new Fail("Not enough coins: " + f.name + " costs " + f.coins + " and you have " + p.coins);
            p.coins -= f.coins;
            p.frogs.Add(f.id);
            return new { coins = p.coins, data = FrogJson(f, p) };
        }

        object Search(Req r)
        {
            var me = PlayerOf(r);
            string text = r.Str("playername")?.Trim();
            if (string.IsNullOrEmpty(text)) throw new Fail("Please enter a player name to search for");
            return new
            {
                data = state.players
                    .Where(p => !p.ai && p.id != me.id && p.playername != null && p.playername.Contains(text, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(p => p.playername).Take(20).Select(p => new { p.id, p.playername }).ToList(),
            };
        }

        static object PlayerJson(PlayerRec p)
        {
            return new
            {
                p.id, p.ai, p.playername, p.username, password = (string)null, p.email, p.validated, p.dateValidated,
                p.dateCreated, p.dateActive, p.lastIpAddress, p.continent, p.country, p.coins, p.noads,
                p.notifyFriendOnline, p.enableAudio, p.emoticons,
            };
        }

        static object FrogJson(FrogRec f, PlayerRec p)
        {
            return new
            {
                f.name, f.gameThumbnailResource, f.webThumbnailUrl, gameAssetName = f.frogAssetName, f.coins, f.limited,
                f.id, claimed = p.frogs.Contains(f.id),
            };
        }
        #endregion

        #region rounds: stats, games, leaderboards, profile
        List<RoundRec> RoundsOf(int playerId)
        {
            return state.rounds.Where(x => x.playerId == playerId).ToList();
        }

        static double Best(List<RoundRec> rounds, Func<RoundRec, double> value)
        {
            return rounds.Count == 0 ? 0 : rounds.Max(value);
        }

        static double Average(List<RoundRec> rounds, Func<RoundRec, double> value)
        {
            return rounds.Count == 0 ? 0 : rounds.Average(value);
        }

        /// <summary>Records a round; the bests answered are those before this round.</summary>
        object CreateStats(Req r)
        {
            RequireUser(r);
            var p = Player(r.Int("data[playerId]")) ?? throw new Fail("Unknown player");
            var killer = Player(r.Int("data[killerPlayerId]"));
            var before = RoundsOf(p.id);
            var round = new RoundRec
            {
                id = state.rounds.Count == 0 ? 1 : state.rounds.Max(x => x.id) + 1,
                playerId = p.id,
                killerPlayerId = killer?.id ?? 0,
                points = r.Int("data[points]"),
                coins = r.Int("data[coins]"),
                multiplier = r.Dbl("data[multiplier]"),
                flies = r.Int("data[flies]"),
                frogs = r.Int("data[frogs]"),
                revengeFrogs = r.Int("data[revengeFrogs]"),
                playLength = r.Dbl("data[playLength]"),
                time = DateTime.UtcNow,
            };
            state.rounds.Add(round);
            p.coins += round.coins;
            return new
            {
                data = new
                {
                    statId = round.id,
                    killerPlayername = killer?.playername,
                    bestPointsToday = (int)Best(before.Where(x => x.time.Date == round.time.Date).ToList(), x => x.points),
                    bestPointsAllTime = (int)Best(before, x => x.points),
                },
            };
        }

        object GameList(Req r)
        {
            int playerId = r.Int("playerId"), killerId = r.Int("killerPlayerId");
            var rows = state.rounds
                .Where(x => (playerId <= 0 || x.playerId == playerId) && (killerId <= 0 || x.killerPlayerId == killerId))
                .OrderByDescending(x => x.time).ThenByDescending(x => x.id).ToList();
            return Page(rows, r, (x, position) => new
            {
                x.id, score = x.points, x.playerId, playername = Player(x.playerId)?.playername, x.killerPlayerId,
                killerPlayername = Player(x.killerPlayerId)?.playername, timeago = Ago(x.time),
            });
        }

        object GameDetail(Req r)
        {
            var g = state.rounds.FirstOrDefault(x => x.id == r.Int("gameId")) ?? throw new Fail("Unknown game");
            return new
            {
                data = new
                {
                    g.playerId, playername = Player(g.playerId)?.playername, g.killerPlayerId, killerPlayername = Player(g.killerPlayerId)?.playername,
                    score = g.points, g.multiplier, g.frogs, g.flies, timeago = Ago(g.time),
                },
            };
        }

        /// <summary>
        /// Players with at least one round, best first. World, continent, country and friend boards
        /// rank the total points; the best_* boards the best single round.
        /// </summary>
        List<(PlayerRec p, double score)> Ranking(IEnumerable<PlayerRec> scope, string kind)
        {
            Func<List<RoundRec>, double> score = kind switch
            {
                "best_score" => rs => Best(rs, x => x.points),
                "best_multiplier" => rs => Best(rs, x => x.multiplier),
                "best_flies" => rs => Best(rs, x => x.flies),
                "best_frogs" => rs => Best(rs, x => x.frogs),
                _ => rs => rs.Sum(x => x.points),
            };
            return scope.Select(p => (p, rounds: RoundsOf(p.id))).Where(x => x.rounds.Count > 0)
                .Select(x => (x.p, score: score(x.rounds))).OrderByDescending(x => x.score).ThenBy(x => x.p.id).ToList();
        }

        /// <summary>The region is that of playerId when given, else of the session's player.</summary>
        object Leaderboard(Req r, string kind)
        {
            var me = Player(r.Int("playerId"));
            if (me == null && r.Str("playerSession") is string s && playerSessions.TryGetValue(s, out int id)) me = Player(id);
            if (me == null && kind is "continent" or "country" or "friend") throw new Fail("Invalid player session");
            IEnumerable<PlayerRec> scope = kind switch
            {
                "continent" => state.players.Where(p => p.continent == me.continent),
                "country" => state.players.Where(p => p.country == me.country),
                "friend" => state.players.Where(p => p.id == me.id || FriendIds(me.id).Contains(p.id)),
                _ => state.players,
            };
            var reply = Page(Ranking(scope, kind), r, (x, position) => new { x.p.id, x.p.playername, x.score, position });
            reply["continentId"] = me?.continent;
            reply["countryId"] = me?.country;
            return reply;
        }

        object Profile(Req r)
        {
            var p = r.Int("playerId") > 0 ? Player(r.Int("playerId")) ?? throw new Fail("Unknown player") : PlayerOf(r);
            var rs = RoundsOf(p.id);
            int Rank(Func<PlayerRec, bool> inScope) => Ranking(state.players.Where(inScope), "world").FindIndex(x => x.p.id == p.id) + 1;
            return new
            {
                data = new
                {
                    p.playername,
                    worldRank = Rank(x => true),
                    continentRank = Rank(x => x.continent == p.continent),
                    countryRank = Rank(x => x.country == p.country),
                    continentId = p.continent,
                    countryId = p.country,
                    pointsBest = (int)Best(rs, x => x.points),
                    pointsAverage = Average(rs, x => x.points),
                    pointsTotal = rs.Sum(x => x.points),
                    multiplierBest = Best(rs, x => x.multiplier),
                    multiplierAverage = Average(rs, x => x.multiplier),
                    frogsBest = (int)Best(rs, x => x.frogs),
                    frogsAverage = Average(rs, x => x.frogs),
                    frogsTotal = rs.Sum(x => x.frogs),
                    fliesBest = (int)Best(rs, x => x.flies),
                    fliesAverage = Average(rs, x => x.flies),
                    fliesTotal = rs.Sum(x => x.flies),
                    frogs = state.frogs.Where(f => p.frogs.Contains(f.id)).Select(f => FrogJson(f, p)).ToList(),
                },
            };
        }

        /// <summary>page (corrected into 1..totalPages), totalPages (at least 1) and the page's rows.</summary>
        static Dictionary<string, object> Page<T>(List<T> rows, Req r, Func<T, int, object> row)
        {
            int limit = r.Int("limit") > 0 ? Math.Min(r.Int("limit"), 100) : 10;
            int totalPages = Math.Max(1, (rows.Count + limit - 1) / limit);
            int page = Math.Clamp(r.Int("page"), 1, totalPages);
            int skip = (page - 1) * limit;
            return new Dictionary<string, object>
            {
                ["page"] = page,
                ["totalPages"] = totalPages,
                ["data"] = rows.Skip(skip).Take(limit).Select((x, i) => row(x, skip + i + 1)).ToList(),
            };
        }

        static string Ago(DateTime time)
        {
            double s = (DateTime.UtcNow - time).TotalSeconds;
            if (s < 60) return "just now";
            (double n, string unit) = s < 3600 ? (s / 60, "minute") : s < 86400 ? (s / 3600, "hour") : (s / 86400, "day");
            int whole = (int)n;
            return whole + " " + unit + (whole == 1 ? "" : "s") + " ago";
        }
        #endregion
    }
}

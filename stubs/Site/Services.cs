// Stand-in for the two outside services the library calls: the support-ticket API (the library's
// WebClient.FreshdeskApiUrl, here https://127.0.0.1:<port>/freshdesk/api/v2/) and the radio
// directory's station lists (WebClient.RadioDirectoryUrl, here https://127.0.0.1:<port>/radiotime/),
// answered from the seed's TicketFields and Radio.
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalreNor.Site
{
    public static class Services
    {
        private static IResult Json(object value, int status = 200) => Results.Content(JsonConvert.SerializeObject(value), "application/json", statusCode: status);

        public static void Map(WebApplication app, SiteStore store)
        {
            // The API key travels as Basic auth, "key:X".
            bool Authorized(HttpContext http) => http.Request.Headers.Authorization.ToString().StartsWith("Basic ", StringComparison.Ordinal);
            var unauthorized = Json(new { code = "invalid_credentials", message = "You have to be logged in to perform this action." }, 401);

            app.MapGet("/freshdesk/api/v2/ticket_fields", (HttpContext http) => Authorized(http) ? Json(store.Data.TicketFields) : unauthorized);

            // A ticket needs the requester's email and one of the "group" field's groups.
            app.MapPost("/freshdesk/api/v2/tickets", async (HttpContext http) =>
            {
                // Any Basic header passes this check, whatever key it carries, while the real
                // ticket API also answers 401 to a key that matches no account.
                if (!Authorized(http))
                {
                    return unauthorized;
                }
                var form = await http.Request.ReadFormAsync();
                var groups = store.Data.TicketFields.Where(f => f.Value<string>("name") == "group")
                    .SelectMany(f => (f["choices"] as JObject)?.Properties().Select(p => p.Value.ToString()) ?? Enumerable.Empty<string>());
                var errors = new JArray();
                // Only the email counts as the requester here, while the real ticket API also
                // accepts other requester fields such as a requester id or a phone number.
                if (string.IsNullOrEmpty(form["ticket[email]"]))
                {
                    errors.Add(new JObject { ["field"] = "email", ["message"] = "Please specify the requester", ["code"] = "missing_field" });
                }
                if (!groups.Contains(form["ticket[group_id]"].ToString()))
                {
                    errors.Add(new JObject { ["field"] = "group_id", ["message"] = "There is no group matching the given group_id", ["code"] = "invalid_value" });
                }
                if (errors.Count > 0)
                {
                    return Json(new JObject { ["description"] = "Validation failed", ["errors"] = errors }, 400);
                }
                JObject ticket;
                lock (store.Sync)
                {
                    ticket = new JObject
                    {
                        ["id"] = store.Tickets.Count + 1,
                        ["subject"] = form["ticket[subject]"].ToString(),
                        ["description"] = form["ticket[description]"].ToString(),
                        ["email"] = form["ticket[email]"].ToString(),
                        ["group_id"] = long.Parse(form["ticket[group_id]"]),
                        ["priority"] = int.Parse(form["ticket[priority]"]),
                        ["status"] = int.Parse(form["ticket[status]"]),
                        ["attachments"] = new JArray(form.Files.Select(f => new JObject { ["name"] = f.FileName, ["size"] = f.Length })),
                    };
                    store.Tickets.Add(ticket);
                }
                return Json(ticket, 201);
            });

            // Station lists as OPML outlines: the popular ones, or those whose name holds the query.
            IResult Opml(IEnumerable<SeedStation> stations) => Results.Content(new XDocument(new XElement("opml", new XAttribute("version", "1"),
                new XElement("head", new XElement("status", "200")),
                new XElement("body", stations.Select(s => new XElement("outline", new XAttribute("type", "audio"), new XAttribute("text", s.Text),
                    new XAttribute("guide_id", s.GuideId), new XAttribute("image", s.Image ?? string.Empty)))))).ToString(), "text/xml");
            app.MapGet("/radiotime/Browse.ashx", (HttpContext http) =>
                Opml(store.Data.Radio.Where(s => http.Request.Query["filter"] != "s:popular" || s.Popular)));
            app.MapGet("/radiotime/search.ashx", (HttpContext http) =>
                Opml(store.Data.Radio.Where(s => s.Text.Contains(http.Request.Query["query"].ToString(), StringComparison.OrdinalIgnoreCase))));
        }
    }
}

/*
 * Tests the Site's radio channels and support tickets through WebClient. Radio channels are
 * fetched twice, once as the popular list and once as a search. For tickets, the fields are
 * fetched first and turned into default values. One full ticket is then filed and accepted, and
 * one without an email is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HttpStatusCode = System.Net.HttpStatusCode;
using System.Threading.Tasks;
using JalreNor.Site;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Veltelio;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>Support tickets and radio channels, the services' settings aimed at the Site.</summary>
    [Collection("Site")]
    public class SupportAndRadioTests
    {
        [Fact]
        public async Task RadioChannelsComeFromTheDirectorysLists()
        {
            await using var site = await SiteHost.StartAsync();
            using var web = new WebClient(site.Hostname);

            // A null query returns the popular list, and "classical" returns the search results.
            var popular = await web.GetChannelsAsync(null);
            var found = await web.GetChannelsAsync("classical");

            Assert.Equal(new[] { "Solbakken Radio", "Fjord Jazz" }, popular.Select(c => c.Name));
            // The first channel's Url is its station id and its Image is an absolute logo address;
            // the second channel has no Image.
            Assert.Equal(("s1001", "https://127.0.0.1:5443/radiotime/logos/s1001q.png"), (popular[0].Url, popular[0].Image));
            Assert.Null(popular[1].Image);
            Assert.Equal("s1003", found.Single().Url);
        }

        [Fact]
        public async Task TicketIsFiledInTheFieldsFirstGroupWithTheLogAndARefusalIsReturned()
        {
            await using var site = await SiteHost.StartAsync();
            var (fields, fieldsStatus) = await WebClient.FetchVeltelioFreshdeskTicketFields();
            // GetValuesFromFreshdeskFields turns the fields into default values, including
            // group_id, which is checked below against the ticket the Site stores.
            var values = WebClient.GetValuesFromFreshdeskFields(JsonConvert.DeserializeObject<List<FreshdeskField>>(fields));
            var custom = new Dictionary<string, string> { ["cf_UserId"] = "nurse", ["cf_Username"] = "Nora Nurse", ["cf_CreationTime"] = "2026-01-01 12.00" };

            // The two log lines become one .txt attachment of 4 bytes. Its name is the cf_Username
            // value with its space turned to an underscore, followed by cf_CreationTime.
            var (ticket, status) = await WebClient.CreateVeltelioFreshdeskTicketWithAttachmentAndCustomFields("Panel froze", "Room 101", "nurse@care.example", new[] { "a", "b" }, values, custom);
            // No email and no log are given, so the Site answers 400 with one error on the email
            // field.
            var (refusal, refusedStatus) = await WebClient.CreateVeltelioFreshdeskTicketWithAttachmentAndCustomFields("Panel froze", "Room 101", null, null, values);

            Assert.Equal((HttpStatusCode.OK, "79000000517"), (fieldsStatus, values["group_id"]));
            Assert.Equal(HttpStatusCode.Created, status);
            var attachment = JObject.Parse(ticket)["attachments"].Single();
            Assert.Equal(("Nora_Nurse_2026-01-01_12.00.txt", 4), (attachment.Value<string>("name"), attachment.Value<int>("size")));
            Assert.Equal(79000000517, site.Store.Tickets.Single().Value<long>("group_id"));
            Assert.Equal(HttpStatusCode.BadRequest, refusedStatus);
            Assert.Equal("email", JObject.Parse(refusal)["errors"].Single().Value<string>("field"));
        }
    }
}

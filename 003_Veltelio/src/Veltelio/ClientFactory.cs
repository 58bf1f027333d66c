/*
 * Reuses or replaces generated service clients when the API base URL may have changed. Each
 * overload keeps the given client if it exists and already points at baseUrl. Otherwise it builds
 * a new client of the same type with the supplied HTTP client. The factory keeps no state; the
 * returned instance is its only output.
 */
using System.Net.Http;
using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    public static class ClientFactory
    {
        public static UsersClient Create(UsersClient client, string baseUrl, IVeltelioHttpClient httpClient)
        {
            // The comparison is ordinal string equality, so a trailing slash or a case difference
            // counts as a change and yields a new client. A matching URL keeps the old client even
            // if a different httpClient is passed.
            if (client == null || client.BaseUrl != baseUrl)
            {
                client = new UsersClient(baseUrl, httpClient);
            }

            return client;
        }

        public static ProjectsClient Create(ProjectsClient client, string baseUrl, IVeltelioHttpClient httpClient)
        {
            if (client == null || client.BaseUrl != baseUrl)
            {
                client = new ProjectsClient(baseUrl, httpClient);
            }

            return client;
        }

        public static DevicesClient Create(DevicesClient client, string baseUrl, IVeltelioHttpClient httpClient)
        {
            if (client == null || client.BaseUrl != baseUrl)
            {
                client = new DevicesClient(baseUrl, httpClient);
            }

            return client;
        }

        public static ClientsClient Create(ClientsClient client, string baseUrl, IVeltelioHttpClient httpClient)
        {
            if (client == null || client.BaseUrl != baseUrl)
            {
                client = new ClientsClient(baseUrl, httpClient);
            }

            return client;
        }

        public static ControllersClient Create(ControllersClient client, string baseUrl, IVeltelioHttpClient httpClient)
        {
            if (client == null || client.BaseUrl != baseUrl)
            {
                client = new ControllersClient(baseUrl, httpClient);
            }

            return client;
        }

        public static ServerClient Create(ServerClient client, string baseUrl, IVeltelioHttpClient httpClient)
        {
            if (client == null || client.BaseUrl != baseUrl)
            {
                client = new ServerClient(baseUrl, httpClient);
            }

            return client;
        }

        public static ZonesClient Create(ZonesClient client, string baseUrl, IVeltelioHttpClient httpClient)
        {
            if (client == null || client.BaseUrl != baseUrl)
            {
                client = new ZonesClient(baseUrl, httpClient);
            }

            return client;
        }
    }
}

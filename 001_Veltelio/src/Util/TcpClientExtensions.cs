/*
 * Reports whether a TcpClient is connected, giving false for null or when reading Connected
 * throws.
 */
namespace Veltelio.Util
{
    public static class TcpClientExtensions
    {
        public static bool SafeIsConnected(
            this System.Net.Sockets.TcpClient client)
        {
            try
            {
                // For a null client the expression is null, which is not equal to true.
                return client?.Connected == true;
            }
            catch
            {
                return false;
            }

        }
    }
}

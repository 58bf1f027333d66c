/*
 * Installs a process-wide server certificate check: SetUp stores the accepted root certificates, a
 * host name and a callback, forces TLS 1.2 and registers ValidateServerCertficate with
 * ServicePointManager. That callback accepts connections without errors at once. Otherwise it
 * takes the host from the sender, screens it and passes the certificate to ValidateCertificate,
 * which builds its own chain against the stored roots.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.Security;
using System.Security.Cryptography;
using System.Collections.Generic;
using Veltelio.Util;

namespace Veltelio
{
	public static class ServicePointConfiguration
	{
		private static string _hostname;
		private static TrustFailureCallbackDelegate _sslNotTrustedCompletionHandler;
		private static X509Certificate2[] _certCache;

		public static void SetUp(string hostname, X509Certificate2[] VeltelioCertificateAuthorities, TrustFailureCallbackDelegate sslNotTrustedCompletionHandler = null)
		{
			_certCache = VeltelioCertificateAuthorities;
			_hostname = hostname;
			_sslNotTrustedCompletionHandler = sslNotTrustedCompletionHandler;

			// Both settings are global, so they apply to every later ServicePointManager
			// connection in the process.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertficate;
		}

		public static bool ValidateCertificate(string host, X509Certificate cert, X509Chain inputChain, SslPolicyErrors sslPolicyErrors)
		{
			// A fresh chain is built instead of using inputChain, with revocation checks turned
			// off and the stored roots added as an extra store.
			var chain = new X509Chain
			{
				ChainPolicy = {
					RevocationMode = X509RevocationMode.NoCheck,
					VerificationFlags = X509VerificationFlags.NoFlag
				}
			};

			try
			{
                chain.ChainPolicy.ExtraStore.AddRange(_certCache);

				chain.Build(new X509Certificate2(cert));

				var cert2 = chain.ChainElements[0].Certificate;
                // Names come from the certificate's simple name plus each text line of its subject
                // alternative name extension, each line cut with OrdFromFirstIndexEndOf.
                var hostNames = new List<string> { cert2.GetNameInfo(X509NameType.SimpleName, false) };

				var enumerator = cert2.Extensions.GetEnumerator();
				while (enumerator.MoveNext())
				{
					var current = enumerator.Current;
					if (current.Oid.Value != "2.5.29.17")
					{
						continue;
					}

					var str2 = new AsnEncodedData(current.Oid, current.RawData).Format(true);
					var strArray = str2.SplitNoEmpty(new[] { '\r', '\n' });
					hostNames.AddRange(strArray.Select(name => name.OrdFromFirstIndexEndOf("=", 0)));
				}

				// The host must equal one of the names exactly, with an ordinal comparison, so a
				// wildcard name does not match.
				var allHostNamesMismatch = hostNames.All(name => name != host);
				if (allHostNamesMismatch)
				{
					return false;
				}

				// The check accepts here only when the errors are exactly
				// RemoteCertificateNameMismatch, with no chain error combined.
				if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch)
				{
					return true;
				}

				var rootCert = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
				// The top certificate of the chain must carry the thumbprint of a stored root,
				// otherwise the check fails.
				var certCacheValid = _certCache.All(v => v.Thumbprint != rootCert.Thumbprint);
                if (certCacheValid)
				{
					return false;
				}

				// Passes when the chain reports no status or only UntrustedRoot entries, which is
				// what a root known only from the extra store produces.
				return !chain.ChainStatus.Any(v => v.Status != X509ChainStatusFlags.UntrustedRoot);
			}
			finally
			{
				chain.Reset();
			}
		}

		internal static bool ValidateServerCertficate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

            var hostname = string.Empty;
            if (sender is string && !string.IsNullOrEmpty(sender as string))
            {
                hostname = new Uri((sender as string).StartsWith("http", StringComparison.Ordinal) ? (sender as string) : "http://" + (sender as string)).Host;
            }
            else if (sender is HttpRequestMessage)
            {
				hostname = (sender as HttpRequestMessage).RequestUri.Host;
            }
            else if (sender is WebRequest)
            {
				hostname = (sender as WebRequest).RequestUri.Host;
			}

			// Only hosts containing one of two fixed name fragments go on to further checks; all
			// others are refused.
			if (string.IsNullOrEmpty(hostname) || (!hostname.Contains("controller-vendor.example") && !hostname.Contains("controller-cloud.example")))
			{
				return false;
			}

			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
			{
				return false;
			}

			var valid = ValidateCertificate(hostname, certificate, chain, sslPolicyErrors);
			if (!valid)
			{
				Console.WriteLine("Invalid certificate detected when connecting to " + hostname + ": " + certificate.Subject);
			}

			return valid;
		}
	}
}

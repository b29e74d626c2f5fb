using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Galvira.FinTS
{
	/// <summary>
	/// Diese Klasse stellt eine einfache Zertifikatsbehandlung für HTTPS zur Verfügung.
	/// </summary>
	public sealed class FinCommServiceHttpCertificatePolicy: ICertificatePolicy
	{
		static FinCommServiceHttpCertificatePolicy s_aSingleton;

		/// <summary>
		/// Gibt den ICertificatePolicy-Singleton zurück.
		/// </summary>
		public static ICertificatePolicy Singleton
		{
			// Created on first access and then returned for every later call.
			get
			{
				if (s_aSingleton == null)
				{
					s_aSingleton = new FinCommServiceHttpCertificatePolicy();
				}
				return s_aSingleton;
			}
		}

		private FinCommServiceHttpCertificatePolicy()
		{
		}

		bool ICertificatePolicy.CheckValidationResult(ServicePoint sp, X509Certificate cert,
				WebRequest req, int problem)
		{
			// Accepts a certificate only when the framework reports no problem for it.
			return problem == 0;
		}
	}
}

using System;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Describes one request for user credentials (PIN, TAN, passphrase or other input)
	/// and carries the values the user entered.
	/// </summary>
	public class FinCredential
	{
		/// <summary>Heading of the input form.</summary>
		public string Heading;
		/// <summary>Prompt text shown above the input fields.</summary>
		public string Prompt;
		/// <summary>Label of the plain input field, null if there is none.</summary>
		public string InputLabel;
		/// <summary>Minimum length of the plain input.</summary>
		public int InputMinLength;
		/// <summary>Maximum length of the plain input (0 = unlimited).</summary>
		public int InputMaxLength;
		/// <summary>Value of the plain input.</summary>
		public string InputValue;
		/// <summary>Label of the secret input field, null if there is none.</summary>
		public string SecretLabel;
		/// <summary>Minimum length of the secret input.</summary>
		public int SecretMinLength;
		/// <summary>Maximum length of the secret input (0 = unlimited).</summary>
		public int SecretMaxLength;
		/// <summary>Value of the secret input.</summary>
		public string SecretValue;
		/// <summary>Options of the input form.</summary>
		public FinCredentialFlags Options;
	}
}

using System;
using System.IO;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Imports the contacts of an existing DDBAC contact store into a contact folder.
	/// </summary>
	public class FinAdminImporter
	{
		/// <summary>
		/// Creates an importer into the given contact folder.
		/// </summary>
		public FinAdminImporter(IFinContactFolder aContactFolder)
		{
			if (aContactFolder == null)
				throw new ArgumentNullException();
			m_aContactFolder = aContactFolder;
		}

		/// <summary>
		/// Folder of the DDBAC contact store (one contact file per contact).
		/// </summary>
		public static string DDBACContactsPath
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
					Path.Combine("DataDesign", Path.Combine("DDBAC", "Contacts")));
			}
		}

		/// <summary>
		/// Adds each contact of the DDBAC contact store to the folder; files that can't be read are skipped.
		/// </summary>
		/// <returns>The number of imported contacts.</returns>
		public int ImportDDBACContacts()
		{
			string sPath = DDBACContactsPath;
			if (!Directory.Exists(sPath))
				return 0;

			int nCount = 0;
			foreach (string sFilename in Directory.GetFiles(sPath, "*.xml"))
			{
				FinContact aContact = new FinContact();
				try
				{
					aContact.Load(sFilename);
				}
				catch (Exception)
				{
					continue;
				}
				if (aContact.ContactName == null)
					aContact.ContactName = Path.GetFileNameWithoutExtension(sFilename);
				m_aContactFolder.Add(aContact);
				nCount++;
			}
			return nCount;
		}

		private IFinContactFolder m_aContactFolder;
	}
}

/*
 * Keeps an in-memory list of contacts that mirrors the files with one suffix in one directory,
 * sorted by contact name without regard to case. Add saves a new contact under a free file name
 * and links it to this folder, Update saves it again to the same file, and Remove unlinks it and
 * deletes its file. Each linked contact stores its path in its "Filename" entry, and its
 * ContactFolder points back here. Refresh rebuilds the list from the directory: it reuses matching
 * contacts, loads new files and unlinks contacts whose files are gone. GetEnumerator calls Refresh
 * before it enumerates.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Galvira.FinTS {

public sealed class FinContactFolder : IFinContactFolder, IEnumerable {
    private const string DEFAULTSUFFIX = ".xml";

    private static FinContactNameComparer g_aComparer = new FinContactNameComparer();
    private static FinContactFolder g_aDefault = null;

    /// <summary>
    /// Kept sorted by g_aComparer, because Add and FindContact rely on binary search.
    /// </summary>
    ArrayList m_vContactList;
    string m_sContactsPath;
    string m_sSuffix;

    public FinContactFolder(string sContactsPath, string sSuffix) {
        if (sContactsPath==null)  throw new ArgumentNullException();
        m_vContactList = new ArrayList();
        m_sContactsPath = sContactsPath;
        m_sSuffix = sSuffix!=null ? sSuffix : DEFAULTSUFFIX;
        Refresh();
    }

    // Public Properties
    public int Count { get { return m_vContactList.Count; } }

    // read-only
    public string ContactsPath { get { return m_sContactsPath; } }
    //  read-only
    public string Suffix { get { return m_sSuffix; } }

    public void Add(FinContact aContact) {
        if (aContact==null)  throw new ArgumentNullException();
        // A contact that already belongs to any folder, or is already in this list, is refused.
        if (aContact.ContactFolder!=null || m_vContactList.Contains(aContact))  throw new InvalidOperationException();

        // Build filename from ContactName, or use ContactGuid if unavailable.
        string sBasename = aContact.ContactName;
        if (sBasename==null) {
            sBasename = aContact.ContactGuid.ToString();
        } else {
            sBasename = _MakeValidFileName(sBasename);
            if (sBasename=="")  sBasename = aContact.ContactGuid.ToString();
        }
        string sFullpath = Path.Combine(m_sContactsPath, sBasename+m_sSuffix);
        // If the name is taken, a counter starting at 2 goes before the suffix: Bank.xml, then
        // Bank2.xml, Bank3.xml, until no file of that name exists.
        int i = 2;
        while (File.Exists(sFullpath)) {
            sFullpath = Path.Combine(m_sContactsPath, sBasename + i + m_sSuffix);
            ++i;
        }
        aContact.SaveAs(sFullpath);

        // Add contact so that contacts are alphabetically sorted by ContactName.
        i = m_vContactList.BinarySearch(0, m_vContactList.Count, aContact, g_aComparer);
        // A negative result is the bitwise complement of the insertion point. If a contact with
        // the same name exists, the new one is inserted at that match's index, so duplicate names
        // are allowed.
        if (i<0)  i = ~i;  // new index if Contact not present, 
        m_vContactList.Insert(i, aContact);
        aContact["Filename"] = sFullpath;
        // SaveAs runs before any state changes, so if it throws, both the list and the contact
        // stay as they were.
        aContact.ContactFolder = this;  // hook-up last
    }

    public void Update(FinContact aContact) {
        if (aContact==null)  throw new ArgumentNullException();
        if (aContact.ContactFolder!=this || !m_vContactList.Contains(aContact))  
            throw new InvalidOperationException();
        string sFullpath = aContact["Filename"];
        aContact.SaveAs(sFullpath);
    }

    public void Remove(FinContact aContact) {
        if (aContact==null)  throw new ArgumentNullException();
        if (aContact.ContactFolder!=this || !m_vContactList.Contains(aContact))  
            throw new InvalidOperationException();
        string sFullpath = aContact["Filename"];
        aContact.ContactFolder = null;  // unhook first
        aContact["Filename"] = null;
        m_vContactList.Remove(aContact);
        File.Delete(sFullpath);
    }

    public void Refresh() {
        ArrayList vContactList = new ArrayList();

        // get list of all contact files
        string[] vsFilenames = Directory.GetFiles(m_sContactsPath, "*" + m_sSuffix);
        foreach (string sFullpath in vsFilenames) {

            // Find the contact in the current list.
            bool fFound = false;
            // A contact is reused only when its stored Filename equals the path string that
            // Directory.GetFiles returned. The Remove happens just before break, so the enumerator
            // is not used after the list changes.
            foreach (FinContact aContact in m_vContactList) {
                if (aContact["Filename"]==sFullpath) {
                    m_vContactList.Remove(aContact);
                    vContactList.Add(aContact);
                    fFound = true;
                    break;
                }
            }
            if (fFound)  continue;

            // This new contact has not been loaded yet.
            // Load it from the file.
            FinContact aNewContact = new FinContact();
            try {
                aNewContact.Load(sFullpath);
            } catch {
                // A file that fails to load is skipped and does not appear in the list.
                continue;
            }

            // If not ContactName is stored in the contact file,
            // then set contact name to file basename.
            if (aNewContact.ContactName==null) {
                aNewContact.ContactName = Path.GetFileNameWithoutExtension(sFullpath);
            }
            aNewContact["Filename"] = sFullpath;
            aNewContact.ContactFolder = this;
            vContactList.Add(aNewContact);  // new contacts are saved with this folder
        }

        // any remaining contacts are no longer saved in this folder
        while (m_vContactList.Count>0) {
            FinContact aContact = (FinContact)m_vContactList[0];
            aContact.ContactFolder = null;  // unhook
            aContact["Filename"] = null;
            m_vContactList.Remove(aContact);
        }

        vContactList.Sort(g_aComparer);
        m_vContactList = vContactList;
    }


    public IEnumerator GetEnumerator() { 
        Refresh();
        return m_vContactList.GetEnumerator();
    }

    public FinContact FindContact(string sContactName) {
        if (sContactName==null)  throw new ArgumentNullException();
        // The comparer turns the string key into text with ToString and compares it to contact
        // names without regard to case. When names repeat, BinarySearch may return any one of the
        // matches.
        int i = m_vContactList.BinarySearch(0, m_vContactList.Count, sContactName, g_aComparer);
        if (i<0)  return null;
        return (FinContact)m_vContactList[i];
    }

    public static FinContactFolder Default {
        get {
            // The folder is created on first use as Galvira/FinTS under the user's application
            // data directory, and the directory is made if missing; later calls return the same
            // instance.
            if (g_aDefault==null) {
                string sTargetDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string sPath = Path.Combine(sTargetDir, "Galvira" + Path.DirectorySeparatorChar + "FinTS");
                Directory.CreateDirectory(sPath);  // create if not exist
                g_aDefault = new FinContactFolder(sPath, null);
            }
            return g_aDefault;
        }
    }


    class FinContactNameComparer : IComparer {
        public int Compare(Object x, Object y) {
            string sX;
            if (x is FinContact)  sX = ((FinContact)x).ContactName;
            else                  sX = x.ToString();

            string sY;
            if (y is FinContact)  sY = ((FinContact)y).ContactName;
            else                  sY = y.ToString();

            // Case is ignored, and a null ContactName sorts before any name.
            return String.Compare(sX, sY, true);
        }
    }

    /// <summary>
    /// Drops every character listed by Path.GetInvalidFileNameChars, plus spaces, and keeps the
    /// rest in order; for example "My Bank/1" becomes "MyBank1". The result can be empty, and Add
    /// then uses the GUID instead.
    /// </summary>
    static private string _MakeValidFileName(string sBasename) {

        StringBuilder aInvalidChars = new StringBuilder(50);
        aInvalidChars.Append(Path.GetInvalidFileNameChars());
        aInvalidChars.Append(' ');
        char[] cInvalidChars = aInvalidChars.ToString().ToCharArray();
        
        StringBuilder aValid = new StringBuilder(sBasename.Length);
        int i = 0;
        while (i < sBasename.Length) {
            int j = sBasename.IndexOfAny(cInvalidChars, i);
            if (j<0) {
                aValid.Append(sBasename.Substring(i));
                break;
            }
            aValid.Append(sBasename.Substring(i, j-i));
            i = j + 1;
        }
        return aValid.ToString();
    }

}  // class

}  // namespace

// Build step: writes the string table of res/StringTable.txt in the format StringResolver reads
// (no key; each id's slot redirects to its record at 128 KiB and beyond; Latin-1 or UTF-16 text).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

/// <summary>
/// Reads the id-to-text lines of Source and writes Output as a block of Tail bytes holding one
/// 8-byte slot per id, followed by one record per id made of a 4-byte header and the text bytes.
/// </summary>
public class BuildStringTable : Task
{
    /// <summary>
    /// Each line used is the decimal id, a tab, then the text; a line without a tab makes Substring
    /// throw, so Execute fails with an exception.
    /// </summary>
    [Required] public string Source { get; set; }
    [Required] public string Output { get; set; }

    const int K = 0x286D0073;          // offset of an id = id ^ K
    const int S = K ^ 829377603;        // session key StringResolver derives (AssemblyKeyDeriver.DeriveKey() = -1555468019)
    const int HX = -1033119905;
    /// <summary>
    /// Size of the slot block and so the file offset of the first record; each slot offset must
    /// stay below Tail minus 7, or the slot writes throw.
    /// </summary>
    const int Tail = 0x20000;

    public override bool Execute()
    {
        // Sorted by id, so records are appended in ascending id order and their offsets follow
        // that order; a repeated id keeps the text of its last line.
        SortedDictionary<int, string> strings = new SortedDictionary<int, string>();
        foreach (string line in File.ReadAllLines(Source, Encoding.UTF8))
        {
            // Only empty lines and lines whose first character is '#' are skipped.
            if (line.Length == 0 || line[0] == '#')
                continue;
            int tab = line.IndexOf('\t');
            strings[int.Parse(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
        }
        int end = 0;
        foreach (int id in strings.Keys)
            end = Math.Max(end, (id ^ K) + 16);
        byte[] slots = new byte[Tail];
        BitConverter.GetBytes((short)7271).CopyTo(slots, 0);
        BitConverter.GetBytes((short)24761).CopyTo(slots, 2);
        MemoryStream records = new MemoryStream();
        foreach (KeyValuePair<int, string> pair in strings)
        {
            int offset = pair.Key ^ K;
            // An empty text counts as Latin-1; a single character of 256 or above switches the
            // whole text to UTF-16.
            bool latin1 = true;
            foreach (char c in pair.Value)
                latin1 &= c < 256;
            // Latin-1 takes one byte per character, Encoding.Unicode two little-endian bytes, so
            // data.Length is a byte count and not a character count.
            byte[] data = latin1 ? Encoding.GetEncoding(28591).GetBytes(pair.Value) : Encoding.Unicode.GetBytes(pair.Value);
            // Records follow the slot block, so this is the record's absolute file offset: the
            // first is 0x20000, and after a 5-byte text the next is 0x20000 + 4 + 5 = 0x20009.
            int target = Tail + (int)records.Length;
            int v = (target ^ K) ^ -(HX ^ S);
            // The first four bytes of the slot are written in machine byte order and depend on the
            // slot's own offset.
            BitConverter.GetBytes(-2 ^ offset ^ HX ^ S).CopyTo(slots, offset);
            // The four bytes of v are stored in the order bits 8–15, 24–31, 0–7, 16–23, not in
            // plain byte order.
            slots[offset + 4] = (byte)(v >> 8);
            slots[offset + 5] = (byte)(v >> 24);
            slots[offset + 6] = (byte)v;
            slots[offset + 7] = (byte)(v >> 16);
            // Bit 30 flags Latin-1, so the byte length must stay below 2^30; XOR with target ties
            // each header to its own position.
            byte[] header = BitConverter.GetBytes((data.Length | (latin1 ? 0x40000000 : 0)) ^ target ^ HX ^ S);
            records.Write(header, 0, 4);
            records.Write(data, 0, data.Length);
        }
        // File.Create replaces any existing output; slots go first so each target offset matches
        // where its record lands.
        using (FileStream output = File.Create(Output))
        {
            output.Write(slots, 0, slots.Length);
            records.WriteTo(output);
        }
        return true;
    }

    static string Unescape(string text)
    {
        StringBuilder result = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '\\' && i + 1 < text.Length)
            {
                char c = text[++i];
                result.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
            }
            else
                result.Append(text[i]);
        }
        return result.ToString();
    }
}

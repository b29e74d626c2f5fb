/*
 * Reads encrypted, optionally compressed text records from an embedded resource through a
 * lock-guarded, id-keyed cache, alongside three Windows Forms helpers. StringResolver's static
 * constructor records what kind of method triggered it in callerFlags and startupMask. The first
 * DecodeString call opens the resource, reads a key header, and mixes startupMask with
 * AssemblyKeyDeriver's key into sessionKey. Each call then turns an id into a stream offset, reads
 * a flags-and-length header, decrypts, may unscramble with the public key token and decompress,
 * and caches the text. CheckableListBox draws bralevoComboBoxItem rows with check boxes,
 * NamedValue pairs a name with a value, and CollapsiblePanel is a themed panel that folds to a
 * 21-pixel header.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using calraFen;

internal static class StringResolver {
/// <summary>
/// Reads little-endian integers and byte runs through a 4-byte scratch buffer. ReadInt16 and
/// ReadInt32 throw EndOfStreamException when the stream ends early, while ReadBytes returns a
/// shorter array instead.
/// </summary>
private sealed class BinaryStreamReader {
private Stream stream;
private byte[] buffer;
public BinaryStreamReader(Stream source) {
stream = source;
buffer = new byte[4];
}
public Stream GetStream() {
return stream;
}
public short ReadInt16() {
Fill(2);
// Bytes combine low byte first, so reading 0x34 then 0x12 yields 0x1234.
return (short)(buffer[0] | buffer[1] << 8);
}
public int ReadInt32() {
Fill(4);
return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
}
private void ThrowEndOfStream() {
throw new EndOfStreamException();
}
/// <summary>
/// Loops because Stream.Read may return fewer bytes than asked, and treats a zero return as end of
/// stream. A normal return therefore leaves exactly count bytes at the start of buffer.
/// </summary>
private void Fill(int count) {
int offset = 0; int read = 0; if (count == 1) {
read = stream.ReadByte();
if (read == -1) {
ThrowEndOfStream();
}
buffer[0] = (byte)read;
return;
}
do {
read = stream.Read(buffer, offset, count - offset);
if (read == 0) {
ThrowEndOfStream();
}
offset = offset + read;
} while (offset < count);
}
public void Close() {
// Clearing the field before closing makes a second Close call a no-op instead of closing the
// stream twice.
Stream current = stream; stream = null; if (current != null) {
current.Close();
}
buffer = null;
}
/// <summary>
/// Keeps reading until count bytes arrive or Read returns 0. A short tail trims the array, so
/// asking for 10 with 6 left yields 6 bytes, and a count of 0 yields an empty array.
/// </summary>
public byte[] ReadBytes(int count) {
if (count < 0) {
throw new ArgumentOutOfRangeException();
}
byte[] result = new byte[count]; int total = 0; do {
// Here count is the number of bytes still missing, so each pass asks only for the remainder at
// offset total.
int read = stream.Read(result, total, count); if (read == 0) {
break;
}
total = total + read;
count = count - read;
} while (count > 0);
if (total != result.Length) {
byte[] trimmed = new byte[total]; Buffer.BlockCopy(result, 0, trimmed, 0, total); result = trimmed; }
return result;
}
}
/// <summary>
/// Bits set by the static constructor, one per caller kind. DecodeString masks callerFlags with a
/// constant to decide whether state is overwritten.
/// </summary>
[Flags]
private enum CallerFlags {
NoCaller = 1,
ForeignAssembly = 2,
RuntimeHandle = 4,
OwnAssembly = 16
}
[DefaultMember("Item")]
internal sealed class StringCache {
private CacheEntry[] entries;
private int count;
public StringCache() {
entries = new CacheEntry[16];
}
public StringCache(int capacity) {
// Picks the smallest power of two from 16 up that is at least twice capacity, which keeps the load
// at or under one half. For example, capacity 20 doubles to 40 and gives size 64; an overflow to a
// negative size falls back to 16.
int size = 16; capacity <<= 1; for (; size < capacity && size > 0; size <<= 1) {
}
if (size < 0) {
size = 16;
}
entries = new CacheEntry[size];
}
public int GetCount() {
return count;
}
/// <summary>
/// Probes from the home slot and wraps at the end until it finds the key or an empty slot,
/// returning null for an uncached id. The loop ends only because Add keeps free slots by growing
/// past half full.
/// </summary>
public string Lookup(int key) {
CacheEntry[] table = entries;
int length = table.Length;
int index = key & length - 1;
string value = null; while (true) {
if (table[index].Key == key) {
value = table[index].Value;
break;
}
if (table[index].Value == null) {
break;
}
index++;
if (index >= length) {
index = 0;
}
}
return value;
}
/// <summary>
/// Overwrites the value of an existing key, otherwise claims the first empty slot and counts it.
/// Once more than half the slots are used the table doubles, so the 9th entry in a 16-slot table
/// calls Grow.
/// </summary>
public void Add(int key, string value) {
CacheEntry[] table = entries;
int length = table.Length;
int limit = length >> 1; int index = key & length - 1; while (true) {
int existing = table[index].Key; bool empty = table[index].Value == null; if (existing == key || empty) {
table[index].Value = value; if (empty) {
table[index].Key = key;
count++;
if (count > limit) {
Grow();
}
}
return;
}
index++;
if (index >= length) {
index = 0;
}
}
}
internal struct CacheEntry {
public int Key;
public string Value;
}
/// <summary>
/// Rehashes every occupied slot into a table twice as long, because home slots depend on the
/// length, and rebuilds count from the entries moved. If doubling overflows, the table is left
/// unchanged.
/// </summary>
private void Grow() {
CacheEntry[] old = entries; int oldLength = old.Length; int newLength = oldLength * 2; if (newLength <= 0) {
return;
}
CacheEntry[] table = new CacheEntry[newLength]; int filled = 0; for (int i = 0; i < oldLength; i++) {
string value = old[i].Value; if (value != null) {
int key = old[i].Key; int index = key & newLength - 1; while (true) {
if (table[index].Value == null) {
table[index].Value = value;
table[index].Key = key;
filled++;
break;
}
index++;
if (index >= newLength) {
index = 0;
}
}
}
}
entries = table; count = filled; }
}
/// <summary>
/// sharedKey, reader, storedKeyLength, publicKeyToken and sessionKey are filled by the first
/// DecodeString call and reused by later ones under the cache lock. callerFlags and startupMask
/// come from the static constructor, and state steers several checks in DecodeString.
/// </summary>
private static byte[] sharedKey; private static BinaryStreamReader reader; private static StringCache cache; private static CallerFlags callerFlags; private static int state; private static short storedKeyLength; private static byte[] publicKeyToken; private static int sessionKey; private static int startupMask; private static void Decompress(byte[] source, int position, byte[] target) {
// Expands a back-reference stream into target until it is full. A flag byte governs the next eight
// items: a clear bit copies one literal byte, and a set bit reads two bytes as a length (top six
// bits plus 3) and a 10-bit distance back into the output.
int written = 0; int flags = 0; int bit = 128; int size = target.Length; while (written < size) {
if ((bit = bit << 1) == 256) {
bit = 1;
flags = source[position++];
}
if ((flags & bit) != 0) {
// For example, bytes 0x08 0x05 give count 2 + 3 = 5 and distance 5, copying five bytes that start
// five back. A distance reaching before the start ends decompression early.
int count = (source[position] >> 2) + 3; int distance = (source[position] << 8 | source[position + 1]) & 1023; position = position + 2; int from = written - distance; if (from < 0) {
return;
}
// The copy goes byte by byte, so a distance shorter than the length repeats a run, and written <
// size stops it at the end of target.
while ((count = count - 1) >= 0 && written < size) {
target[written++] = target[from++];
}
} else {
target[written++] = source[position++];
}
}
}
[MethodImpl(MethodImplOptions.NoInlining)]
static StringResolver() {
int seed = -952588358;
int salt = seed ^ -331022336;
cache = new StringCache(seed + 1682245005 - salt);
int depth = 1;
StackTrace trace = new StackTrace(depth, false);
depth--;
StackFrame frame = trace.GetFrame(depth);
int mask = -~~-~-~-~((seed ^ 1960407776) + salt) ^ -~~-~-(-~~-~(1368039962 + seed - salt));
MethodBase method = frame == null ? null : frame.GetMethod();
if (frame != null) {
mask ^= -~-~-~~-~(-1996423167 - seed + salt);
}
Type callerType = method == null ? null : method.DeclaringType;
// Exactly one branch runs, so exactly one CallerFlags bit is set: the caller belongs to
// RuntimeMethodHandle, is unknown, is in another assembly, or is in this assembly.
if (callerType == typeof(RuntimeMethodHandle)) {
mask ^= (seed ^ -331021529 ^ salt) + depth;
callerFlags |= CallerFlags.RuntimeHandle;
} else if (callerType == null) {
mask ^= -~~-(-~-~~-~(-1682280630 - seed + salt));
callerFlags |= CallerFlags.NoCaller;
} else if (callerType.Assembly != typeof(StringResolver).Assembly) {
callerFlags |= CallerFlags.ForeignAssembly;
mask ^= (seed ^ -1852785383) - salt;
} else {
mask ^= ~-~-(-~~-~-~(222909092 + seed + salt)) - depth;
callerFlags |= CallerFlags.OwnAssembly;
}
startupMask += mask;
}
[MethodImpl(MethodImplOptions.NoInlining)]
internal static string DecodeString(int id) {
int seed = 209601186;
int salt = -1710661962 - seed;
StringCache cacheLock = cache;
Monitor.Enter(cacheLock);
try {
byte[] key;
int header;
int session;
while (true) {
string cached = cache.Lookup(id);
if (cached != null) {
return cached;
}
// Runs whenever reader is null. It opens the embedded resource, whose name is assembled from
// character pairs packed into integers, and sets up the key material; other calls reuse
// sessionKey.
if (reader == null) {
Assembly executing = Assembly.GetExecutingAssembly();
Assembly calling = Assembly.GetCallingAssembly();
state |= (seed ^ 2129867980) + salt;
StringBuilder resourceName = new StringBuilder();
int nameChars = -1173061959 - seed - salt;
resourceName.Append((char)(nameChars >> 16)).Append((char)nameChars);
nameChars = -1592919694 + seed ^ salt;
resourceName.Append((char)nameChars).Append((char)(nameChars >> 16));
nameChars = -1628027245 - seed + salt;
resourceName.Append((char)nameChars).Append((char)(nameChars >> 16));
nameChars = -1592854158 + seed ^ salt;
resourceName.Append((char)nameChars).Append((char)(nameChars >> 16));
nameChars = (-1644150452 ^ seed) + salt;
resourceName.Append((char)(nameChars >> 16)).Append((char)nameChars);
nameChars = seed + -1593575045 ^ salt;
resourceName.Append((char)nameChars).Append((char)(nameChars >> 16));
nameChars = (seed ^ -1643626154) + salt;
resourceName.Append((char)(nameChars >> 16)).Append((char)nameChars);
Stream resource = executing.GetManifestResourceStream(resourceName.ToString());
int depth = 1;
// Inspects the caller frame the same way the static constructor does, folding the outcome into
// state, which later steps compare with constants.
StackTrace trace = new StackTrace(depth, false);
state ^= -1710655492 - seed - salt | depth;
depth--;
StackFrame frame = trace.GetFrame(depth);
MethodBase method = frame == null ? null : frame.GetMethod();
state ^= depth + (seed + 1710662090 + salt);
Type callerType = method == null ? null : method.DeclaringType;
if (frame == null) {
state ^= -1710848183 - seed ^ salt;
}
bool unexpectedCaller = callerType == typeof(RuntimeMethodHandle);
state ^= 1710662122 + seed + salt;
if (!unexpectedCaller) {
unexpectedCaller = callerType == null;
if (unexpectedCaller) {
state ^= -2114583003 ^ seed ^ salt;
}
}
if (unexpectedCaller == (trace != null)) {
state = 32 ^ state;
}
state ^= 2129870836 - seed + salt | 1 + depth;
reader = new BinaryStreamReader(resource);
// The first unmasked 16-bit word is either the length of one key shared by all records or zero.
// Zero means records carry their own keys, and the next word then gives their fixed length, with
// -1 meaning each record stores its own length.
short headerKeyLength = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-~(seed ^ 2114632992 ^ salt)));
if (headerKeyLength == 0) {
storedKeyLength = (short)(reader.ReadInt16() ^ (short)~-(-~-~~-~-~(seed + 1710637199 + salt)));
} else {
sharedKey = reader.ReadBytes(headerKeyLength);
}
Assembly assembly = executing;
AssemblyName assemblyName;
try {
assemblyName = assembly.GetName();
} catch {
assemblyName = new AssemblyName(assembly.FullName);
}
// An empty token is turned into null, so later steps see either null or a real token.
publicKeyToken = assemblyName.GetPublicKeyToken(); if (publicKeyToken != null && publicKeyToken.Length == 0) {
publicKeyToken = null;
}
// startupMask is consumed once and cleared. Mixed with the low 32 bits of
// AssemblyKeyDeriver.DeriveKey() and constants, it forms sessionKey, which both locates records
// and unmasks per-record keys.
session = startupMask;
startupMask = 0;
session ^= -1604551349 - seed - salt;
long derived = AssemblyKeyDeriver.DeriveKey();
session ^= (int)(uint)derived;
session ^= (-1690301986 ^ seed) + salt;
session ^= -1658081764 - seed - salt;
session ^= seed + 1711377020 + salt + ~-(-~~-~-~(2129864065 - seed ^ salt));
session ^= -~~-(-~-~~((-565183776 ^ seed) - salt));
state = state & (-1896667640 - seed ^ salt) ^ 1710668750 + seed + salt;
sessionKey = session;
if (((int)callerFlags & ~-(-~-~~-(-~~(seed ^ 2114625862 ^ salt)))) == 0) {
state = -2129820372 + seed - salt;
}
} else {
session = sessionKey;
}
// When state equals this constant, the call returns a fixed three-character string without
// touching the resource.
if (state == (seed ^ 2114702596) + salt) {
char[] fallback = new char[3];
fallback[0] = (char)(-1710661906 - seed ^ salt);
fallback[1] = '0';
fallback[2] = (char)((-2114625842 ^ seed) - salt);
return new string(fallback);
}
// XORs id with constants and the session key to get the record's byte offset, so the same id lands
// on a different offset if sessionKey differs.
int offset = id ^ (seed + -2072911184 ^ salt) ^ session;
offset ^= (-1243491397 ^ seed) - salt;
reader.GetStream().Position = offset;
if (sharedKey != null) {
key = sharedKey;
} else {
short keySize;
if (storedKeyLength == -1) {
keySize = (short)(reader.ReadInt16() ^ (2129847130 - seed ^ salt) ^ offset);
} else {
keySize = storedKeyLength;
}
if (keySize == 0) {
key = null;
} else {
key = reader.ReadBytes(keySize);
// Byte i of a per-record key is XORed with byte (i & 3) of sessionKey, low byte first; key byte 5,
// for example, uses bits 8–15.
for (int i = 0; i != key.Length; i++) {
key[i] ^= (byte)(sessionKey >> ((i & 3) << 3));
}
}
}
// The unmasked header either equals the redirect marker or packs flag bits and the payload length.
header = reader.ReadInt32() ^ offset ^ -~~-~-~-~(seed + -1096744432 - salt) ^ session;
if (header != (2129864332 - seed | salt)) {
break;
}
byte[] redirect = reader.ReadBytes(4);
id = seed + 677542057 + salt ^ session;
// Bytes 2, 0, 3 and 1 fill bits 0–7, 8–15, 16–23 and 24–31 of the new id, which is XORed with the
// negated session-derived value.
id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
}
// Three header bits mark skip-cache, one byte per character, and compressed. The mask that follows
// clears them and leaves the encrypted payload length.
bool skipCache = (header & 17619314 + seed - salt) != 0;
bool singleByte = (header & (seed ^ -1040884042 ^ salt)) != 0;
bool compressed = (header & -1628232050 - seed + salt) != 0;
header &= -1896667507 - seed + salt;
// key is null when the record's key length is zero.
byte[] data = XorCipher.Decrypt(key, reader.ReadBytes(header));
// When this condition holds, each payload byte is XORed with a token byte rotated left by 3,
// cycling through token bytes 0–7. For example, 0x81 becomes 0x0C.
if ((publicKeyToken != null) != (state != seed + -2128256520 - salt)) {
for (int i = 0; i < header; i++) {
byte tokenByte = publicKeyToken[7 & i];
tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
data[i] = (byte)(data[i] ^ tokenByte);
}
}
int check = state - 12;
byte[] text;
int textLength;
if (!compressed) {
text = data;
textLength = header;
} else {
// A compressed payload starts with the output length, with bytes 2, 3, 0 and 1 filling bits 0–7,
// 8–15, 16–23 and 24–31; Decompress reads the data from byte 4 onward.
textLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
text = new byte[textLength];
Decompress(data, 4, text);
}
string result;
// Single-byte text widens each byte to a char; otherwise the bytes are read as UTF-16
// little-endian, two per character.
if (singleByte && check == (seed ^ -2115119412 ^ salt)) {
char[] chars = new char[textLength];
for (int i = 0; i < textLength; i++) {
chars[i] = (char)text[i];
}
result = new string(chars);
} else {
result = Encoding.Unicode.GetString(text, 0, text.Length);
}
check += -1710661835 - seed - salt + (check & 3) << 5;
// Unless check reaches the expected value, the decoded text is replaced with a number formatted by
// a one-character format string.
if (check != (-2129313300 + seed ^ salt)) {
int number = id + header ^ -1709725394 - seed - salt ^ check & (seed ^ 2114628187) + salt;
StringBuilder format = new StringBuilder();
int formatChar = -1710661874 - seed - salt;
format.Append((char)(byte)formatChar);
result = number.ToString(format.ToString());
}
// Records without the skip flag are interned and cached under the final id, which follows any
// redirect. When the count reaches a set value, the stream and key material are released, and a
// later cache miss reopens them.
if (!skipCache) {
result = string.Intern(result);
cache.Add(id, result);
if (cache.GetCount() == 1710663383 + seed + salt) {
reader.Close();
reader = null;
publicKeyToken = null;
sharedKey = null;
}
}
return result;
} finally {
// Releases the lock on every path, including the early returns and any EndOfStreamException from a
// truncated resource.
Monitor.Exit(cacheLock);
}
}
}
/// <summary>
/// Owner-drawn list box whose items must be bralevoComboBoxItem. A check toggles on a click near
/// the left edge, on a double-click anywhere in a row, or on Space; each toggle repaints the row
/// and raises CheckedChanged.
/// </summary>
public sealed class CheckableListBox : ListBox {
private System.ComponentModel.Container components;
private EventHandler CheckedChanged;

public CheckableListBox() {
InitializeComponent();
// OwnerDrawFixed makes the control raise DrawItem for each row, which is routed to PaintItem.
DrawMode = DrawMode.OwnerDrawFixed;
DrawItem += new DrawItemEventHandler(
delegate(object sender, DrawItemEventArgs e) { PaintItem(sender, e); }
);
Click += new EventHandler(
delegate(object sender, EventArgs e) {
Point p = this.PointToClient(Control.MousePosition);
int index = this.IndexFromPoint(p);
if (index > -1) {
bralevoComboBoxItem item = (bralevoComboBoxItem)this.Items[index];
// Matches where PaintItem draws the boxes, at 3 px for top-level items and 13 px for sub-items. A
// sub-item accepts clicks up to 30 px in, and any item accepts clicks up to 15 px.
if ((item.IsSubItem && p.X <= 30) || p.X <= 15) {
item.Checked = !item.Checked;
this.Invalidate(this.GetItemRectangle(index));
if (CheckedChanged != null) {
CheckedChanged(this, EventArgs.Empty);
}
}
}
}
);
this.DoubleClick += new EventHandler(
delegate(object sender, EventArgs e) {
Point p = this.PointToClient(Control.MousePosition);
int index = this.IndexFromPoint(p);
if (index > -1) {
bralevoComboBoxItem item = (bralevoComboBoxItem)this.Items[index];
item.Checked = !item.Checked;
this.Invalidate(this.GetItemRectangle(index));
if (CheckedChanged != null) {
CheckedChanged(this, EventArgs.Empty);
}
}
}
);
this.KeyDown += new KeyEventHandler(
delegate(object sender, KeyEventArgs e) {
if (e.KeyCode == Keys.Space) {
bralevoComboBoxItem item = this.SelectedItem as bralevoComboBoxItem;
if (item != null) {
item.Checked = !item.Checked;
this.Invalidate(this.GetItemRectangle(this.SelectedIndex));
if (CheckedChanged != null) {
CheckedChanged(this, EventArgs.Empty);
}
}
}
}
);
}

/// <summary>
/// Subscribes with a compare-and-swap loop: if another thread changes CheckedChanged between the
/// read and the swap, the loop retries on the new value, so concurrent subscriptions are not lost.
/// </summary>
public void AddCheckChanged(EventHandler pEvent) {
EventHandler eventHandler = this.CheckedChanged;
EventHandler eventHandler2;
do {
eventHandler2 = eventHandler;
EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, pEvent);
eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.CheckedChanged, value, eventHandler2);
}
while (eventHandler != eventHandler2);
}

/// <summary>
/// Mirror of AddCheckChanged using Delegate.Remove; removing a handler that was never added leaves
/// the list as it was.
/// </summary>
public void RemoveCheckChanged(EventHandler pEvent) {
EventHandler eventHandler = this.CheckedChanged;
EventHandler eventHandler2;
do {
eventHandler2 = eventHandler;
EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, pEvent);
eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.CheckedChanged, value, eventHandler2);
}
while (eventHandler != eventHandler2);
}

/// <summary>
/// Returns checked items in list order; the foreach cast throws if any item is not a
/// bralevoComboBoxItem.
/// </summary>
public List<bralevoComboBoxItem> GetCheckedItems() {
List<bralevoComboBoxItem> retList = new List<bralevoComboBoxItem>();
foreach (bralevoComboBoxItem item in this.Items) {
if (item.Checked)
retList.Add(item);
}
return retList;
}

/// <summary>
/// Only ever sets the check, and it raises CheckedChanged even when the item was already checked.
/// </summary>
public void CheckItem(int pIndex) {
bralevoComboBoxItem item = (bralevoComboBoxItem)this.Items[pIndex];
item.Checked = true;
this.Invalidate(this.GetItemRectangle(pIndex));
if (CheckedChanged != null) {
CheckedChanged(this, EventArgs.Empty);
}
}

private void InitializeComponent() {
this.components = new System.ComponentModel.Container();
}

/// <summary>
/// Fills the row with the highlight color or the box's back color, then draws the check box and
/// text. Top-level items get a box at 3 px and signed text at 15 px, and sub-items a box at 13 px
/// and the bare name at 30 px. A ComboBox sender also works, through its Items.
/// </summary>
public void PaintItem(object sender, System.Windows.Forms.DrawItemEventArgs e) {
if (e.Index >= 0 && !DesignMode) {
ListControl box = (ListControl)sender;
System.Collections.IList items;
if (box is ComboBox) items = ((ComboBox)box).Items;
else items = ((ListBox)box).Items;
System.Drawing.Color c;
bralevoComboBoxItem item = (bralevoComboBoxItem)items[e.Index];
if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
c = SystemColors.HighlightText;
}
else {
c = item.Color;
}
StringFormat f = new StringFormat();
f.Alignment = StringAlignment.Near;
bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
e.Graphics.FillRectangle(new SolidBrush(selected ? SystemColors.Highlight : box.BackColor), e.Bounds);
char sign = '#';
// The sign is '-' for Ausgabe, '+' for Einnahme, a space for undefiniert, and '#' for any other
// type.
if (item.Type == bralevoComboBoxItem.ItemStatus.Ausgabe)
sign = '-';
else if (item.Type == bralevoComboBoxItem.ItemStatus.Einnahme)
sign = '+';
else if (item.Type == bralevoComboBoxItem.ItemStatus.undefiniert)
sign = ' ';
string text;
if (!item.IsSubItem) {
DrawCheckBox(e.Graphics, e.Bounds.X + 3, e.Bounds.Y + 2, item.Checked, selected);
text = sign + StringResolver.DecodeString(678239256) + item.Name;
// Trim drops the leading space that undefiniert items get as their sign.
e.Graphics.DrawString(text.Trim(), box.Font, new SolidBrush(c), e.Bounds.X + 15, e.Bounds.Y, f);
}
else {
DrawCheckBox(e.Graphics, e.Bounds.X + 13, e.Bounds.Y + 2, item.Checked, selected);
e.Graphics.DrawString(item.Name, box.Font, new SolidBrush(c), e.Bounds.X + 30, e.Bounds.Y, f);
}
e.DrawFocusRectangle();
}
}

/// <summary>
/// Draws a square with 9 px sides and, when checked, an X from corner to corner. Rows in the
/// selected state use the highlight text color instead of gray and black.
/// </summary>
private void DrawCheckBox(System.Drawing.Graphics e, int x, int y, bool check, bool selected) {
e.DrawRectangle(selected ? new Pen(SystemColors.HighlightText) : Pens.DarkGray, x, y, 9, 9);
if (check) {
e.DrawLine(selected ? new Pen(SystemColors.HighlightText) : Pens.Black, x + 2, y + 2, x + 7, y + 7);
e.DrawLine(selected ? new Pen(SystemColors.HighlightText) : Pens.Black, x + 7, y + 2, x + 2, y + 7);
}
}

/// <summary>
/// Linear scan that stops at the first item whose ID equals pId.
/// </summary>
public bool ContainsId(Guid pId) {
foreach (bralevoComboBoxItem item in this.Items) {
if (item.ID == pId) return true;
}
return false;
}

public bool ContainsName(string pName) {
foreach (bralevoComboBoxItem item in this.Items) {
// Uses the string == operator, so the match is ordinal and case-sensitive.
if (item.Name == pName) return true;
}
return false;
}
}
/// <summary>
/// Pairs a name with a typed value and an untyped tag. ToString returns the name, so list controls
/// display the name.
/// </summary>
public sealed class NamedValue<T0>
{
protected string name = string.Empty;
protected object tag;
protected T0 _Value;

public T0 GetValue() {
return this._Value;
}

public void SetValue(T0 pValue) {
this._Value = pValue;
}

public string GetName() {
return this.name;
}

public void SetName(string pName) {
this.name = pName;
}

public object GetTag() {
return this.tag;
}

public void SetTag(object pValue) {
this.tag = pValue;
}

public NamedValue(string Name, T0 Value) {
this.SetValue(Value);
this.name = Name;
}

public override string ToString() {
return this.name;
}
}

/// <summary>
/// Top-down flow panel with a themed 20 px title bar and a chevron button at the top right.
/// Clicking the button switches between AutoSize (expanded) and a fixed height of 21 (collapsed);
/// the panel counts as collapsed whenever Height is exactly 21.
/// </summary>
public sealed class CollapsiblePanel : System.Windows.Forms.FlowLayoutPanel
{
    private System.ComponentModel.IContainer components;
    private string _Text;
    private bool _Visible;
    private bool _Hidden;
    private bool expandable = true;
    private Rectangle expandLocation = new Rectangle();

    public CollapsiblePanel() {
        this.BackColor = Theme.colorTable.ToolStripGradientBegin;
        this.Margin = new System.Windows.Forms.Padding(0);
        // A top padding of 25 keeps child controls below the title bar that OnPaint draws.
        this.Padding = new System.Windows.Forms.Padding(5, 25, 0, 0);

        InitializeComponent();

        this.FlowDirection = FlowDirection.TopDown;
        this.WrapContents = false;
        this.SetShown(this.Visible);

        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
        this.components = new System.ComponentModel.Container();
    }
    #endregion
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Browsable(true)]
    public override string Text {
        get { return _Text; }
        set {
            _Text = value;
            Invalidate();
        }
    }

    public bool GetCanCollapse() {
        return this.expandable;
    }

    public void SetCanCollapse(bool setting) {
        this.expandable = setting;
        this.Invalidate();
    }

    public void SetHidden(bool setting) {
        this._Hidden = setting;
        // Visible is derived from two flags and is true only when the panel is shown and not
        // hidden, so shown and hidden together give false. Setting Visible directly is overwritten
        // by the next call to either setter.
        this.Visible = this._Visible ? !this._Hidden : false;
    }

    public void SetShown(bool setting) {
        this._Visible = setting;
        this.Visible = this._Visible ? !this._Hidden : false;
    }

    protected override void OnMouseLeave(EventArgs e) {
        base.OnMouseLeave(e);
        if (GetCanCollapse())
            this.Cursor = Cursors.Default;
    }

    protected override void OnMouseMove(MouseEventArgs e) {
        base.OnMouseMove(e);
        if (GetCanCollapse()) {
            if (expandLocation.Contains(e.X, e.Y)) {
                this.Cursor = Cursors.Hand;
            }
            else {
                this.Cursor = Cursors.Default;
            }
        }
    }

    protected override void OnClick(EventArgs e) {
        base.OnClick(e);
        // Toggles only when the cursor is the hand, which OnMouseMove sets only while collapsing
        // is enabled and the pointer is over expandLocation.
        if (this.Cursor == Cursors.Hand) {
            if (IsCollapsed()) {
                Expand();
            }
            else {
                Collapse();
            }
        }
    }

    private void Expand() {
        this.AutoSize = true;
        this.Invalidate();
    }

    public void Collapse() {
        this.AutoSize = false;
        this.Height = 21;
        this.Invalidate();
    }

    public bool IsCollapsed() {
        return this.Height == 21;
    }

    protected override void OnResize(EventArgs e) {
        base.OnResize(e);
        // The button area is 14×12, starts 21 px from the right edge, and is centered in the top
        // padding. With Padding.Top 25, it starts at y = (25 − 14) / 2 = 5.
        expandLocation = new Rectangle(Width - 21, (Padding.Top - 14) / 2, 14, 12);
    }

    protected override void OnInvalidated(InvalidateEventArgs e) {
        base.OnInvalidated(e);
        // Recomputed on invalidation as well as on resize, so the hit area stays in step with the
        // painted button.
        expandLocation = new Rectangle(Width - 21, (Padding.Top - 14) / 2, 14, 12);
    }

    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        int top = 0;
        // The title bar fill, its light top and left lines, its bottom border and the bold caption
        // are drawn only when Text is non-empty.
        if (!string.IsNullOrEmpty(this.Text)) {
            e.Graphics.FillRectangle(new SolidBrush(Theme.colorTable.ToolStripGradientBegin), 1, top, Width - 1, 20);

            e.Graphics.DrawLine(new Pen(new SolidBrush(Color.FromArgb(254, 254, 254)), 1f), 1, top, 1, 20);
            e.Graphics.DrawLine(new Pen(new SolidBrush(Color.FromArgb(254, 254, 254)), 1f), 1, top, Width - 1, top);

            e.Graphics.DrawLine(new Pen(new SolidBrush(Theme.colorTable.borderInt()), 1f), 1, 20, Width - 1, 20);

            using (Font headerFont = new Font(DefaultFont.FontFamily, 8.25f, FontStyle.Bold)) {
                e.Graphics.DrawString(Text, headerFont, new SolidBrush(Theme.colorTable.txtBright()), 5, 5);
            }
        }

        // Border
        e.Graphics.DrawLine(new Pen(new SolidBrush(Theme.colorTable.OverflowButtonGradientEnd)), 0, 0, 0, Height);

        // Expand Button
        if (GetCanCollapse()) {
            Pen p = new Pen(new SolidBrush(Theme.colorTable.txtBright()));
            Point[] points = new Point[3];
            int x = expandLocation.X + 5;
            int y = expandLocation.Y + 2;
            int h = 3;
            int vOffset = 3;
            // Collapsed draws two downward chevrons and expanded two upward ones, each 6 px wide,
            // 3 px tall and stacked 3 px apart. With expandLocation at (Width − 21, 5), they start
            // at (Width − 16, 7).
            if (IsCollapsed()) {


                points[0] = new Point(x, y);
                points[1] = new Point(x + h, y + h);
                points[2] = new Point(x + (2 * h), y);
                e.Graphics.DrawLines(p, points);

                points[0] = new Point(x, y + vOffset);
                points[1] = new Point(x + h, y + h + vOffset);
                points[2] = new Point(x + (2 * h), y + vOffset);
                e.Graphics.DrawLines(p, points);

            }
            else {
                points[0] = new Point(x, y + h);
                points[1] = new Point(x + h, y);
                points[2] = new Point(x + (2 * h), y + h);
                e.Graphics.DrawLines(p, points);
                points[0] = new Point(x, y + h + vOffset);
                points[1] = new Point(x + h, y + vOffset);
                points[2] = new Point(x + (2 * h), y + h + vOffset);
                e.Graphics.DrawLines(p, points);
            }
        }
    }
}

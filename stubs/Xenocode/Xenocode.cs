// Stand-in for the Xenocode obfuscator's marker attributes (Xenocode.Client.Attributes).
// They only mark classes for the obfuscator; they have no behaviour.
using System;

namespace Xenocode.Client.Attributes
{
	/// <summary>Marks a type whose symbols the obfuscator may or may not rename.</summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	public sealed class RenameSymbolAttribute : Attribute
	{
		public RenameSymbolAttribute(bool bRename) { }
	}

	/// <summary>Marks an entry point for the obfuscator.</summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	public sealed class EntryPointAttribute : Attribute
	{
		public EntryPointAttribute() { }
	}
}

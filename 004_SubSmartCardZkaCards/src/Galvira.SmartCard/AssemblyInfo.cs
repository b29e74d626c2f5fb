using System.Runtime.CompilerServices;

// the tests check the APDU and PIN block codings
[assembly: InternalsVisibleTo("SmartCard.Tests")]

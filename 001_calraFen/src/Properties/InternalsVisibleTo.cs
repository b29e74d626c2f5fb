using System.Runtime.CompilerServices;

// AppData and the data layer are internal; the tests drive them as the program does
[assembly: InternalsVisibleTo("calraFen.Tests")]

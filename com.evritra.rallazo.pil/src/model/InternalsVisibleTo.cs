using System.Runtime.CompilerServices;

// The tests reach the internal InkML classes and the stroke builders' internal members.
[assembly: InternalsVisibleTo("WRITEit.Tests")]

using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ixsato.Tests")]

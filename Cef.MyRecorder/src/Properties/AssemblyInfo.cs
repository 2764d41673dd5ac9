using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Cef.Tests")]

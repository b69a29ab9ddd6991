using System.Runtime.CompilerServices;

// The tests reach the internal interop classes (GenerateAssemblyInfo is off, so the csproj item is not emitted).
[assembly: InternalsVisibleTo("Bestmix.Tests")]

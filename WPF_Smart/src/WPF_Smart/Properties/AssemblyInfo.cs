using System.Runtime.CompilerServices;

// The tests reach the internal helpers (StringCipher, StringCompression, PWDSafe).
[assembly: InternalsVisibleTo("SmartDispo.Tests")]

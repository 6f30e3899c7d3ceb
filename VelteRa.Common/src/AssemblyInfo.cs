using System.Runtime.CompilerServices;

// The lane client's print window fills the named parts of the print controls.
[assembly: InternalsVisibleTo("VelteRa3")]

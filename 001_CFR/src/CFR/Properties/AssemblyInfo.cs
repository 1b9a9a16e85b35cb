using System.Runtime.CompilerServices;

// The administration windows and the settings file are internal, as in a program of this assembly;
// the suite host (DataSuite) opens them, and the tests drive them.
[assembly: InternalsVisibleTo("DataSuite")]
[assembly: InternalsVisibleTo("Cfr.Tests")]

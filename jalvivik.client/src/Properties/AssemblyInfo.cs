using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("冲印泡泡")]
[assembly: AssemblyProduct("冲印泡泡")]
[assembly: ComVisible(false)]
// Program.AssemblyGuid reads this; the single-instance mutex is named by it.
[assembly: Guid("52c4b363-721e-4801-ba7a-e83478700d27")]
[assembly: AssemblyVersion("1.0.0.0")]
// GenerateAssemblyInfo is off for every project, so the test assembly is named here.
[assembly: InternalsVisibleTo("jalvivik.tests.client")]
